/*
 * Top-level processing contract with a synchronous restore step and an asynchronous processing
 * run.
 */
using System.Threading.Tasks;

namespace Correct.Medium.Domain.Services;

public interface IProcessingService
{
    void Restore();
    Task ProcessAsync();
}
