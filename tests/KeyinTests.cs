// One test for each key-in job, run as the program joins them: the host started on the example drawing,
// the key-in sent through Session.Keyin, its dialog driven through its controls.
using System.Linq;
using System.Windows.Forms;
using Xunit;

public class KeyinTests : HostTest
{
    [Fact]
    public void Version() => Ui(() =>
    {
        Start();
        Keyin("PW_ZALLERA VERSION");
        Assert.Contains(Messages, m => m.Contains("Version: 1.0, built "));
    });
}
