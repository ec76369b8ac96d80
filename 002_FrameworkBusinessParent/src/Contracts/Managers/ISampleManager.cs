/*
 * Contract for a manager that runs one asynchronous job.
 */
using System.Threading.Tasks;

namespace Framework.Business.Parent.Contracts.Managers
{
    public interface ISampleManager
    {
        Task ExecuteJobAsync();
    }
}
