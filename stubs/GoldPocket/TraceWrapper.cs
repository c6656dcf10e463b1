// Stand-in for the maker's tracing library (GoldPocket.Util.Tracing), which is not to be had
// here: only the member adminSrv calls, writing the message to standard error.
namespace GoldPocket.Util.Tracing
{
    public class TraceWrapper
    {
        public static void TraceError(string message)
        {
            System.Console.Error.WriteLine(message);
        }
    }
}
