// Stand-in for the scheduler that collects and uploads the program's data capture files through
// the Data Capture Service: no timer runs, so stopping has nothing to wait for.
using System.Threading.Tasks;

namespace Ixtelin.Kel.Services.BigData
{
    public static class DCSService
    {
        public static Task Stop()
        {
            return Task.CompletedTask;
        }
    }
}
