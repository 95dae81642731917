/*
 * Holds the role name and role instance name that identify which role instance a graph belongs to.
 * Both start as empty strings rather than null, and the two-argument constructor sets them through
 * the properties.
 */
namespace AlmeVel.PerfWorkbench.Azure.Monitor.graphview
{
    public class GraphEntityMetaData
    {
        private string roleName = "";
        public string RoleName
        {
            get { return roleName; }
            set { roleName = value; }
        }

        private string roleInstanceName = "";
        public string RoleInstanceName
        {
            get { return roleInstanceName; }
            set { roleInstanceName = value; }
        }

        public GraphEntityMetaData() { }

        public GraphEntityMetaData(string paramRoleName, string paramRoleInstanceName)
        {
            this.RoleName = paramRoleName;
            this.RoleInstanceName = paramRoleInstanceName;
        }
    }
}
