/*
 * Holds one freezer slot: the element stored in it, and a lock flag, set from creation, that
 * callers check before using the slot.
 */
namespace SolreTro
{
    public class Freezer
    {
        private ElementBasic frzContent = null;
        private bool isLocked = true;

        public ElementBasic FrzContent
        {
            get { return frzContent; }
            set { frzContent = value; }
        }

        public bool IsLocked
        {
            get { return isLocked; }
            set { isLocked = value; }
        }

        public Freezer()
        {

        }
    }
}
