namespace ASP
{
    /// <summary>
    /// The Site's Application Class
    /// </summary>
    public class global_asax : System.Web.HttpApplication
    {
    }
}
