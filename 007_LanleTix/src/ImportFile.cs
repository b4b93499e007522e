/*
 * Holds one company's import file (its name and data) with that company's flat-file batching
 * settings, which are copied in once by the constructor.
 */
using BrateVex.Pub.Common;
using BrateVex.Pub.Common.DataObjects;
using BrateVex.Pub.Integration;
using BrateVex.Pub.Utils;
using EldeNix.Utils;

namespace LanleTix
{
    class ImportFile
    {
        public int BspCompanyId { get; private set; }
        public string FileName { get; set; }
        public string FileData { get; set; }
        private int _iBatchSize = 1;

        public bool BatchingEnabled { get; private set; }

        public int BatchSize {
            get {
                // With batching off, any stored size is ignored: a stored 500 still yields
                // int.MaxValue, so the whole file counts as one batch.
                if (!BatchingEnabled) {
                    return int.MaxValue;
                }
                return _iBatchSize;
            }

            private set {
                _iBatchSize = value;
            }
        }

        public ImportFile(dsoTransactionList.droBspCompanys company)
        {
            BspCompanyId = company.BspCompanyID;

            BatchingEnabled = company.ImportFlatFileBatchingEnabled;
            // Stored even when batching is disabled, though the getter then hides it.
            BatchSize = company.ImportFlatFileBatchSize;
        }
    }
}
