// ProjectWise replacement: a session opens the datasource $PW_DATASOURCES/<name>/ and signs in the
// user whose name and password are given (none when they do not match); a datasource that does not
// exist throws.
public class PWSession
{
    public PWSession(string dataSource, string user, string password)
    {
        PWWrapper.Open(dataSource, user, password);
    }
}
