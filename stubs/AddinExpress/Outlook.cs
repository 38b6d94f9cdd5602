// Stand-in for the mail client's interop types (Microsoft.Office.Interop.Outlook): a mail, and
// the explorer whose selection the add-in reads. The host example fills them.
namespace Microsoft.Office.Interop.Outlook
{
    public class MailItem
    {
        public string EntryID { get; set; }
        public string Subject { get; set; }
        public string HTMLBody { get; set; }
    }

    public class Selection
    {
        private readonly object[] items;

        public Selection(object[] items)
        {
            this.items = items;
        }

        public int Count
        {
            get { return items.Length; }
        }

        // Indexes start at 1, as in the mail client's collections.
        public object this[int index]
        {
            get { return items[index - 1]; }
        }
    }

    public class Explorer
    {
        public Explorer(params object[] selectedItems)
        {
            Selection = new Selection(selectedItems);
        }

        public Selection Selection { get; private set; }
    }
}
