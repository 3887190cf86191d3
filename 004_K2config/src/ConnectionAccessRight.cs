using Evrivik.Classes;

namespace K2config
{
    /// <summary>
    /// The access right of a connection, with one property per AccessRightsChecker test that the
    /// windows ask for.
    /// </summary>
    public class ConnectionAccessRight
    {
        private readonly AccessRight accessRight;

        public ConnectionAccessRight(AccessRight accessRight)
        {
            this.accessRight = accessRight;
        }

        public AccessRight AccessRight
        {
            get { return this.accessRight; }
        }

        public bool HasDeleteSystemVariable
        {
            get { return AccessRightsChecker.HasDeleteSystemVariable(this.accessRight); }
        }
    }
}
