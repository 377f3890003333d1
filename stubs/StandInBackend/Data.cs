// Stand-in backend: the fixed things it reads from standin-data.json.
namespace StandInBackend
{
    internal class Data
    {
    }
}
