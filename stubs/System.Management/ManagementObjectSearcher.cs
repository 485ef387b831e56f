// Stands in for System.Management.ManagementObjectSearcher: runs a WQL select against the
// instances this machine answers (see Local_machine) in the root\cimv2 namespace.
namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        private const string DEFAULT_SCOPE = "root\\cimv2";

        private readonly string scope;
        private readonly ObjectQuery query;

        public ManagementObjectSearcher(string queryString) : this(DEFAULT_SCOPE, queryString)
        {
        }

        public ManagementObjectSearcher(ObjectQuery query)
        {
            scope = DEFAULT_SCOPE;
            this.query = query;
        }

        public ManagementObjectSearcher(string scope, string queryString)
        {
            this.scope = scope;
            query = new ObjectQuery(queryString);
        }

        /// <summary>
        /// The matching instances, each holding the selected properties.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            string path = scope.StartsWith("\\\\.\\") ? scope.Substring(4) : scope;
            if (!string.Equals(path, DEFAULT_SCOPE, StringComparison.OrdinalIgnoreCase))
                throw new ManagementException("Invalid namespace " + scope);

            Wql wql = Wql.Parse(query.QueryString);
            var found = new System.Collections.Generic.List<ManagementBaseObject>();
            foreach (ManagementObject instance in Local_machine.Instances(wql.Class_name))
            {
                if (wql.Matches(instance))
                    found.Add(wql.Project(instance));
            }
            return new ManagementObjectCollection(found);
        }

        /// <summary>
        /// Holds nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
