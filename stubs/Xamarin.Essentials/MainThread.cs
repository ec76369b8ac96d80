// Stand-in for Xamarin.Essentials MainThread (the served package throws off a phone): work is
// handed to Xamarin.Forms' Device dispatcher, which the phone host provides.
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action) => Device.BeginInvokeOnMainThread(action);

        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask) => Device.InvokeOnMainThreadAsync(funcTask);
    }
}
