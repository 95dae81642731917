/*
 * Groups a GraphEntity with the metadata naming the role and role instance it belongs to; both
 * start null until set.
 */
namespace AlmeVel.PerfWorkbench.Azure.Monitor.graphview
{
    public class GraphView
    {
        private GraphEntity graphEnt;

        public GraphEntity GraphEnt
        {
            get { return graphEnt; }
            set { graphEnt = value; }
        }

        private GraphEntityMetaData graphEntMetaData;

        public GraphEntityMetaData GraphEntMetaData
        {
            get { return graphEntMetaData; }
            set { graphEntMetaData = value; }
        }
    }
}
