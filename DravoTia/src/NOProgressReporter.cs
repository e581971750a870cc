namespace DravoTia
{
    /// <summary>Basic class to implement a reporter for XPS progress, used with XPS DLL..</summary>
    public class NOProgressReporter : DLLAPI
    {
        /// <summary>Callback handler to set progress and report status to an XPS DLL.</summary>
        public NOProgressReporterHandler mHandler;
    }
}
