// ProjectWise replacement: a session opens the datasource $PW_DATASOURCES/<name>/ and signs in
// its single sign-on account; a datasource that does not exist throws.
public class PWSession
{
    public PWSession(string dataSource)
    {
        PWWrapper.Open(dataSource);
    }
}
