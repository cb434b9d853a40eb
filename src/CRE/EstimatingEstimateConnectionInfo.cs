/*
 * Describes an estimating estimate store as a Pervasive connection named "Estimating Estimate" at
 * the given estimate path, with an optional password.
 */
using Sage.Data.AOF;

namespace Sage.Data.CRE
{
    /// <summary>
    /// Connection information for estimating estimates.
    /// </summary>
    public class EstimatingEstimateConnectionInfo : CREPervasiveConnectionInfo
    {
        #region Private Constructors

        private EstimatingEstimateConnectionInfo()
        {
        }

        #endregion

        #region Public Constructors

        public EstimatingEstimateConnectionInfo(string estimatePath) : base("Estimating Estimate", estimatePath)
        {
        }


        /// <summary>
        /// Passes null as the user id, so only the path and password identify the connection.
        /// </summary>
        public EstimatingEstimateConnectionInfo(string estimatePath, string password) :
            base("Estimating Estimate", estimatePath, null, password)
        {
        }


        #endregion

        #region protected "Methods"

        /// <summary>
        /// The private constructor leaves everything to the base class; this type adds no fields of
        /// its own to copy.
        /// </summary>
        protected override IConnectionInfo CreateType()
        {
            return new EstimatingEstimateConnectionInfo();
        }

        #endregion
    }
}
