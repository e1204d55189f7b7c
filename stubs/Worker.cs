// Stand-in for the maker's Solribex.Domain.Application.Workers library: only what the discovery
// library calls.
namespace Solribex.Domain.Application.Workers
{
    /// <summary>
    /// Something that runs in the background between Start and Stop.
    /// </summary>
    public interface Worker
    {
        void Start();

        void Stop();
    }
}
