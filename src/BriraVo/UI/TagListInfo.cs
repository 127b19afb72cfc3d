/*
 * Pairs a tag's EPC and model with the text shown for it in a list.
 */
namespace BriraVo.UI
{
    public class TagListInfo
    {
        public string Epc;
        public string Model;
        public string NameInList;

        public TagListInfo(string newEpc, string newModel, string newNameInList)
        {
            Epc = newEpc;
            Model = newModel;
            NameInList = newNameInList;
        }

        /// <summary>
        /// List controls display the NameInList text.
        /// </summary>
        public override string ToString()
        {
            return NameInList;
        }
    }
}
