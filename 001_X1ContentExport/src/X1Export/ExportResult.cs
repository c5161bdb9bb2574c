using System.Collections.Generic;

namespace X1Export
{
    class ExportResult
    {
        private string metadataFile;
        public string MetadataFile { get { return metadataFile; } set { metadataFile = value; } }

        private List<ExportItem> itemsFailedList = new List<ExportItem>();
        public List<ExportItem> ItemsFailedList { get { return itemsFailedList; } set { itemsFailedList = value; } }

        /// <summary>
        /// Writes the description and the current results file onto the caller's own item and stores
        /// that same instance. Adding one item twice gives two entries that both show the last description.
        /// </summary>
        public void Add(ExportItem exportItem, string description)
        {
            exportItem.FailureDesc = description;
            exportItem.MetadataFile = metadataFile;
            itemsFailedList.Add(exportItem);
        }

        /// <summary>
        /// Logs nothing when the list is empty. Otherwise it logs one count line and then one entry
        /// per failed item.
        /// </summary>
        public void Log()
        {
            if (itemsFailedList.Count > 0)
            {
                Logger.Info("Items failed during processing: " + itemsFailedList.Count + " Item(s).");
                for (int i = 0; i < itemsFailedList.Count; i++)
                {
                    Logger.Info("Item #" + itemsFailedList[i].Position + " : " +
                        itemsFailedList[i].ToString() +
                        "\nfailed with cause: \n" +
                        itemsFailedList[i].FailureDesc);
                }
            }
        }
    }
}
