/*
 * NUnit tests that read system tables through Sage.Data.AOF.DataAccessor, built from
 * CurrentConnectionInfo.GetSystemInfo(), so they need a reachable system database with seeded
 * rows. The populated tests run one query each and require at least one row back. They then scan
 * every row for specific expected records, setting a flag for each record found. Finally they
 * assert each flag.
 */
using System;
using System.Data;
using NUnit.Framework;

namespace Sage.Data.CRE.Tests
{
    [TestFixture]
    public class STOSettingsTests
    {
        [Test]
        public void TestDSTAccessor()
        {
            // Row checks below read columns by position, so this column order matters: row[0]
            // SOURCE_APPL, row[1] DESTINATION_APPL, row[2] ACTIVATION_REQUIRED, row[3]
            // CREATE_ENTRIES, row[4] UPDATE_TYPE.
            string query = "SELECT SOURCE_APPL, DESTINATION_APPL, ACTIVATION_REQUIRED, CREATE_ENTRIES, UPDATE_TYPE FROM DST_TS_INTERFACES";
            Sage.Data.AOF.DataAccessor dataAccessor = new Sage.Data.AOF.DataAccessor(CurrentConnectionInfo.GetSystemInfo());
            DataTable returnData = dataAccessor.GetDataTable(query);
            // Checked first so an empty table fails with this message rather than with the later
            // not-found messages.
            Assert.IsTrue(returnData.Rows.Count > 0, "No information from the PostAndInterfaceSettings table was returned");
            Boolean foundAPGL = false;
            Boolean foundJCCM = false;
            // Every row is tested against both patterns, and a flag never resets once true, so row
            // order and duplicate rows do not affect the result.
            foreach (DataRow row in returnData.Rows)
            {
                // AP to GL must have activation and entry creation both false and UPDATE_TYPE 3; a
                // DBNull in any compared column makes its direct cast throw InvalidCastException
                // instead of failing the assertion.
                if (((string)row[0] == "AP")
                 && ((string)row[1] == "GL")
                 && ((bool)row[2] == false)
                 && ((bool)row[3] == false)
                 && ((int)row[4] == 3))
                {
                    foundAPGL = true;
                }
                // JC to CM differs from AP to GL: activation is required and UPDATE_TYPE is 1.
                if (((string)row[0] == "JC")
                 && ((string)row[1] == "CM")
                 && ((bool)row[2] == true)
                 && ((bool)row[3] == false)
                 && ((int)row[4] == 1))
                {
                    foundJCCM = true;
                }
            }

            Assert.IsTrue(foundAPGL, "Did not find the AP to GL entry.");
            Assert.IsTrue(foundJCCM, "Did not find the JC to CM entry.");
        }

        [Test]
        public void TestAPLAccessor()
        {
            // Indices used below: row[3] BATCH_TOTALS, row[4] UPDATES, row[6] USING_RLS; SHOW, EIS
            // and IN_PARTIAL_WSI are selected but never checked.
            string query = "SELECT APPL_ABBR, APPL_NAME, SHOW, BATCH_TOTALS, UPDATES, EIS, USING_RLS, IN_PARTIAL_WSI FROM APL_TS_APPLICATIONS";
            Sage.Data.AOF.DataAccessor dataAccessor = new Sage.Data.AOF.DataAccessor(CurrentConnectionInfo.GetSystemInfo());
            DataTable returnData = dataAccessor.GetDataTable(query);
            Assert.IsTrue(returnData.Rows.Count > 0, "No information from the FieldApplication table was returned");
            Boolean foundAP = false;
            Boolean foundPM = false;
            foreach (DataRow row in returnData.Rows)
            {
                if (((string)row[0] == "AP")
                 && ((string)row[1] == "Accounts Payable")
                 && ((bool)row[3])
                 && ((bool)row[4]))
                {
                    foundAP = true;
                }
                // PM also requires USING_RLS true, which the AP check ignores.
                if (((string)row[0] == "PM")
                 && ((string)row[1] == "Property Management")
                 && ((bool)row[3])
                 && ((bool)row[4])
                 && ((bool)row[6]))
                {
                    foundPM = true;
                }
            }

            Assert.IsTrue(foundAP, "Did not find AP");
            Assert.IsTrue(foundPM, "Did not find PM");
        }

        [Test]
        public void TestFLDAccessor()
        {
        }

        [Test]
        public void TestNAMAccessor()
        {
            // Indices used below: row[3] PRENAMED_ONLY, row[8] DLL_REQUIRED, row[11] NUM_NAMES,
            // row[12] to row[14] NAME_0 to NAME_2.
            string query = "SELECT FILE_TYPE, DESCRIPTION, NO_DICTIONARY, PRENAMED_ONLY, NAMED_ONLY, ALLOW_DIR_CHANGE, EXT_DISALLOW_DIR_CHANGE, GLOBAL, DLL_REQUIRED, USING_RLS, NO_SECURITY, NUM_NAMES, NAME_0, NAME_1, NAME_2, NAME_3, NAME_4 FROM NAM_TS_FILE_TYPES";
            Sage.Data.AOF.DataAccessor dataAccessor = new Sage.Data.AOF.DataAccessor(CurrentConnectionInfo.GetSystemInfo());
            DataTable returnData = dataAccessor.GetDataTable(query);
            Assert.IsTrue(returnData.Rows.Count > 0, "No information from the DataFileInformation table was returned");
            Boolean foundAPIFile = false;
            Boolean foundBLIFile = false;
            foreach (DataRow row in returnData.Rows)
            {
                // String == is ordinal and case-sensitive, so "api" must match exactly; this
                // record needs DLL_REQUIRED and two names, "new" then "history".
                if (((string)row[0] == "api")
                 && ((string)row[1] == "invoice")
                 && ((bool)row[8])
                 && ((int)row[11] == 2)
                 && ((string)row[12] == "new")
                 && ((string)row[13] == "history"))
                {
                    foundAPIFile = true;
                }
                // The bli record needs PRENAMED_ONLY as well and three names in order; NAME_3 and
                // NAME_4 are not compared.
                if (((string)row[0] == "bli")
                 && ((string)row[1] == "invoice")
                 && ((bool)row[3])
                 && ((bool)row[8])
                 && ((int)row[11] == 3)
                 && ((string)row[12] == "unbilled")
                 && ((string)row[13] == "billed")
                 && ((string)row[14] == "history"))
                {
                    foundBLIFile = true;
                }
            }
            Assert.IsTrue(foundAPIFile, "Did not find the api file.");
            Assert.IsTrue(foundBLIFile, "Did not find the bli file.");
        }
    }
}
