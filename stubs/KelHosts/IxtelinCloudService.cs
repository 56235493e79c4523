// Stand-in for the cloud sync of the user's settings, whose server can't be had: no sync runs.
namespace Ixtelin.Kel.Services
{
    public class IxtelinCloudService
    {
        public static IxtelinCloudService Default { get; } = new IxtelinCloudService();

        public void CancelSync()
        {
        }
    }
}
