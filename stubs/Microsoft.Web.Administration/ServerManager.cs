// Stand-in for IIS's Microsoft.Web.Administration, which is not served: IIS is the host the API ran
// under on Windows. LicenseService recycles its application pool after an activation; here there
// is no pool to recycle, so Recycle does nothing.
namespace Microsoft.Web.Administration
{
    public class ServerManager
    {
        public ApplicationPoolCollection ApplicationPools { get; } = new();
    }

    public class ApplicationPoolCollection
    {
        public ApplicationPool this[string name] => new();
    }

    public class ApplicationPool
    {
        public void Recycle()
        {
        }
    }
}
