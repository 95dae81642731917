namespace AlmeVel.PerfWorkbench.Azure.Monitor
{
    /// <summary>
    /// Sample data...
    /// </summary>
    /// 
    public class GridData
    {
        /// <summary>
        /// A public field, not a property, so it is not a source for WPF bindings on Name.
        /// </summary>
        public string Name;
    }
}
