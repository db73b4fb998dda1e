/*
 * Declares a P/Invoke binding to one Windows App Runtime export, called with no arguments and
 * returning an int.
 */
#pragma warning disable
namespace Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS
{
    using global::System.Runtime.InteropServices;

    internal static class NativeMethods
    {
        const string DllName = "Microsoft.WindowsAppRuntime.dll";

        /// <summary>
        /// ExactSpelling stops the marshaller from trying A- or W-suffixed names, so only this
        /// exact export is bound.
        /// </summary>
        [DllImport(DllName, EntryPoint = "WindowsAppRuntime_EnsureIsLoaded", ExactSpelling = true, CharSet = CharSet.Unicode)]
        internal static extern int WindowsAppRuntime_EnsureIsLoaded();
    }
}

#pragma warning restore
