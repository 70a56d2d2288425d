// Stand-in for Xamarin.Essentials.Share: the phone's share sheet. Sharing text prints
// "SHARED <title>: <text>" to standard output.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public abstract class ShareRequestBase
    {
        protected ShareRequestBase() { }

        public string Title { get; set; }
    }

    public class ShareTextRequest : ShareRequestBase
    {
        public ShareTextRequest() { }

        public string Text { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));
            Console.WriteLine("SHARED " + request.Title + ": " + request.Text);
            return Task.CompletedTask;
        }
    }
}
