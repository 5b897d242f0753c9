// Part of the MicroStation stand-in: the host program. It reads the cfg, loads the add-ins of MS_DGNAPPS with
// their key-in tables, opens the design file, runs key-ins and shows a Key-in window with the messages.
//   ustation.exe [-c file.cfg] [design file] [-k "key-in"]...
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Linq;
using Bentley.DgnPlatformNET;
using Bentley.Interop.MicroStationDGN;
using Bentley.MstnPlatformNET;

namespace UStation
{
    public static class Host
    {
        /// <summary>Every line the stand-in printed: messages, attachments, models, key-ins sent.</summary>
        public static List<string> Messages = new List<string>();

        /// <summary>Key-ins that no add-in handles (VBA, the host's own commands).</summary>
        public static List<string> SentKeyins = new List<string>();

        internal static ApplicationImpl App = new ApplicationImpl();
        internal static DesignImpl ActiveDesign = new DesignImpl("", null);
        internal static ModelImpl ActiveModel = ActiveDesign.DefaultModel;
        internal static event Action<string> Printed;

        static readonly List<AddIn> addIns = new List<AddIn>();
        static readonly List<KeyValuePair<string[], MethodInfo>> keyinHandlers = new List<KeyValuePair<string[], MethodInfo>>();
        static readonly Dictionary<long, AttachmentImpl> handles = new Dictionary<long, AttachmentImpl>();
        static long lastHandle;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int ClipHandler(IntPtr modelRef, IntPtr points, int count);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void SetClipHandler(ClipHandler handler);

        // Kept in a field so the collector never frees what libstdmdlbltin.so calls back.
        static readonly ClipHandler clipHandler = SetClip;

        [DllImport("libdl.so.2")]
        static extern IntPtr dlopen(string file, int mode);

        [DllImport("libdl.so.2")]
        static extern IntPtr dlsym(IntPtr handle, string name);

        /// <summary>
        /// Starts the stand-in afresh: variables from the environment and cfgFile, the add-ins of
        /// MS_DGNAPPS loaded and run, then designFile (may be null) opened as the active file.
        /// </summary>
        public static void Start(string cfgFile, string designFile)
        {
            Messages.Clear();
            SentKeyins.Clear();
            addIns.Clear();
            keyinHandlers.Clear();
            handles.Clear();
            App = new ApplicationImpl();
            ActiveDesign = new DesignImpl("", null);
            ActiveModel = ActiveDesign.DefaultModel;
            ConfigurationManager.Reset(cfgFile);
            RegisterClipHandler(Path.GetDirectoryName(typeof(Host).Assembly.Location));

            string[] folders = ConfigurationManager.GetVariable("MS_ADDINPATH").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string name in ConfigurationManager.GetVariable("MS_DGNAPPS").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string file = folders.Select(f => Path.Combine(LocalPath(f.Trim()), name.Trim() + ".dll")).FirstOrDefault(File.Exists);
                if (file == null)
                    Message("Error", "Add-in not found: " + name, "");
                else
                    LoadAddIn(file);
            }

            if (designFile == null)
                return;
            ActiveDesign = DesignImpl.Open(designFile);
            ActiveModel = ActiveDesign.DefaultModel;
            foreach (AddIn addIn in addIns)
                addIn.RaiseNewDesignFile(AddIn.NewDesignFileEventArgs.When.AfterCreateOrOpen);
        }

        static void LoadAddIn(string file)
        {
            string name = Path.GetFileNameWithoutExtension(file);
            Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name)
                ?? Assembly.LoadFrom(file);
            RegisterClipHandler(Path.GetDirectoryName(Path.GetFullPath(file)));
            ReadCommandTable(assembly);
            foreach (Type type in assembly.GetTypes().Where(t => t.IsDefined(typeof(AddInAttribute), false)))
            {
                var addIn = (AddIn)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public,
                    null, new object[] { IntPtr.Zero }, null);
                addIns.Add(addIn);
                addIn.Load(new string[0]);
            }
        }

        /// <summary>
        /// The KeyinHandler entries of the embedded KeyinTree "commands.xml": Keyin words and the
        /// static method (namespace.class.method) that takes the rest of the line.
        /// </summary>
        static void ReadCommandTable(Assembly assembly)
        {
            using (Stream stream = assembly.GetManifestResourceStream("commands.xml"))
            {
                if (stream == null)
                    return;
                foreach (XElement handler in XElement.Load(stream).Descendants().Where(e => e.Name.LocalName == "KeyinHandler"))
                {
                    string function = (string)handler.Attribute("Function");
                    int dot = function.LastIndexOf('.');
                    MethodInfo method = assembly.GetType(function.Substring(0, dot), true)
                        .GetMethod(function.Substring(dot + 1), BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                    keyinHandlers.Add(new KeyValuePair<string[], MethodInfo>(Words((string)handler.Attribute("Keyin")), method));
                }
            }
        }

        static string[] Words(string line)
        {
            return line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// The longest add-in key-in whose words start the line (any case) gets the rest of the line;
        /// "xy=x,y[,z]" and "reset" go to the running primitive command; anything else is sent on.
        /// A failing key-in is reported as an error message.
        /// </summary>
        internal static void Keyin(string keyin)
        {
            try
            {
                string[] words = Words(keyin);
                KeyValuePair<string[], MethodInfo> handler = keyinHandlers
                    .Where(h => h.Key.Length <= words.Length && h.Key.Where((w, i) => string.Equals(w, words[i], StringComparison.OrdinalIgnoreCase)).Count() == h.Key.Length)
                    .OrderByDescending(h => h.Key.Length).FirstOrDefault();
                IPrimitiveCommandEvents primitive = App.Commands.Primitive;
                string line = keyin.Trim();
                if (handler.Value != null)
                {
                    handler.Value.Invoke(null, new object[] { Rest(keyin, handler.Key.Length) });
                }
                else if (primitive != null && line.StartsWith("xy=", StringComparison.OrdinalIgnoreCase))
                {
                    double[] c = line.Substring(3).Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                    var point = new Point3d { X = c[0], Y = c[1], Z = c.Length > 2 ? c[2] : 0 };
                    primitive.DataPoint(ref point, null);
                }
                else if (primitive != null && line.Equals("reset", StringComparison.OrdinalIgnoreCase))
                {
                    primitive.Reset();
                }
                else
                {
                    SentKeyins.Add(keyin);
                    Print("Keyin sent: " + keyin);
                }
            }
            catch (Exception e)
            {
                Exception cause = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                Message("Error", "Key-in failed: " + keyin, cause.GetType().Name + ": " + cause.Message);
            }
        }

        /// <summary>The line after its first count words, without surrounding blanks.</summary>
        static string Rest(string line, int count)
        {
            int i = 0;
            for (int word = 0; word < count; word++)
            {
                while (i < line.Length && char.IsWhiteSpace(line[i]))
                    i++;
                while (i < line.Length && !char.IsWhiteSpace(line[i]))
                    i++;
            }
            return line.Substring(i).Trim();
        }

        internal static void Message(string priority, string brief, string details)
        {
            Print(priority + ": " + brief + (string.IsNullOrEmpty(details) ? "" : " | " + details));
        }

        /// <summary>One line to standard output, Messages and the Key-in window.</summary>
        internal static void Print(string line)
        {
            Messages.Add(line);
            Console.WriteLine(line);
            if (Printed != null)
                Printed(line);
        }

        /// <summary>Paths are written the Windows way; here '\' is a separator too.</summary>
        internal static string LocalPath(string path)
        {
            return Path.DirectorySeparatorChar == '/' ? path.Replace('\\', '/') : path;
        }

        internal static long RegisterHandle(AttachmentImpl attachment)
        {
            handles[++lastHandle] = attachment;
            return lastHandle;
        }

        /// <summary>
        /// Hands the clip callback to the libstdmdlbltin.so in folder, the copy that the add-ins
        /// there call.
        /// </summary>
        static void RegisterClipHandler(string folder)
        {
            string library = Path.Combine(folder, "libstdmdlbltin.so");
            if (!File.Exists(library))
                return;
            IntPtr register = dlsym(dlopen(library, 2), "stdmdlbltin_setClipHandler");
            Marshal.GetDelegateForFunctionPointer<SetClipHandler>(register)(clipHandler);
        }

        /// <summary>mdlRefFile_setClip: the polygon (x,y pairs, UORs) becomes the attachment's clip.</summary>
        static int SetClip(IntPtr modelRef, IntPtr points, int count)
        {
            AttachmentImpl attachment;
            if (!handles.TryGetValue((long)modelRef, out attachment))
                return 1;
            var xy = new double[count * 2];
            Marshal.Copy(points, xy, 0, xy.Length);
            attachment.Clip = Enumerable.Range(0, count).Select(i => new Point2d { X = xy[2 * i], Y = xy[2 * i + 1] }).ToList();
            Print("Attachment clipped: " + attachment.AttachName + " " + string.Join(" ", attachment.Clip.Select(Geo.Text)));
            return 0;
        }

        [STAThread]
        static int Main(string[] args)
        {
            string cfgFile = null, designFile = null;
            var keyins = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "-c")
                    cfgFile = args[++i];
                else if (args[i] == "-k")
                    keyins.Add(args[++i]);
                else
                    designFile = args[i];
            }
            System.Windows.Forms.Application.EnableVisualStyles();
            Start(cfgFile, designFile);
            foreach (string keyin in keyins)
            {
                if (keyin.Trim().Equals("exit", StringComparison.OrdinalIgnoreCase))
                    return 0;
                Keyin(keyin);
            }
            System.Windows.Forms.Application.Run(new KeyinWindow());
            return 0;
        }
    }

    /// <summary>A key-in field (Enter runs the line, "exit" closes) above the list of messages.</summary>
    internal class KeyinWindow : Form
    {
        readonly TextBox keyin = new TextBox { Dock = DockStyle.Top };
        readonly ListBox messages = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };

        internal KeyinWindow()
        {
            Text = "Key-in";
            Width = 800;
            Height = 400;
            Controls.Add(keyin);
            Controls.Add(messages);
            messages.BringToFront();
            messages.Items.AddRange(Host.Messages.ToArray());
            Host.Printed += Add;
            FormClosed += (sender, e) => Host.Printed -= Add;
            keyin.KeyDown += KeyinKeyDown;
        }

        void Add(string line)
        {
            messages.Items.Add(line);
            messages.TopIndex = messages.Items.Count - 1;
        }

        void KeyinKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Enter)
                return;
            e.SuppressKeyPress = true;
            string line = keyin.Text.Trim();
            keyin.Clear();
            if (line.Equals("exit", StringComparison.OrdinalIgnoreCase))
                Close();
            else if (line.Length > 0)
            {
                Session.Instance.Keyin(line);
                // Under Mono a modal dialog that ends by hiding itself (ClippingDialog's Select Shape)
                // leaves the other windows disabled; the key-in has returned, so take input again.
                Enabled = true;
            }
        }
    }
}
