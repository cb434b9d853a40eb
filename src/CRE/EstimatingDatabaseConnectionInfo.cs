/*
 * Describes an estimating database as a Pervasive connection named "Estimating Database" at a
 * given data path. CreateType yields a blank instance.
 */
using Sage.Data.AOF;

namespace Sage.Data.CRE
{
    /// <summary>
    /// Connection information for estimating databases.
    /// </summary>
    public class EstimatingDatabaseConnectionInfo : CREPervasiveConnectionInfo
    {
        #region Private Constructors

        private EstimatingDatabaseConnectionInfo()
        {
        }

        #endregion

        #region Public Constructors

        public EstimatingDatabaseConnectionInfo(string dataPath) : base("Estimating Database", dataPath)
        {
        }


        /// <summary>
        /// The null fills the user id slot, so only a password is stored. CurrentConnectionInfo
        /// builds this one after decoding an encoded password.
        /// </summary>
        public EstimatingDatabaseConnectionInfo(string dataPath, string password) :
            base("Estimating Database", dataPath, null, password)
        {
        }


        #endregion

        #region protected "Methods"

        /// <summary>
        /// Uses the private constructor, so only what the base class holds is carried over.
        /// </summary>
        protected override IConnectionInfo CreateType()
        {
            return new EstimatingDatabaseConnectionInfo();
        }

        #endregion
    }
}
