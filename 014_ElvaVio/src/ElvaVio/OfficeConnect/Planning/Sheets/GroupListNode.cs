/*
 * Holds a run of sibling nodes from first to last at one level, the same triple that
 * traverseDepthFirst passes to its callback.
 */
namespace ElvaVio.OfficeConnect.Planning.Sheets
{
    public class GroupListNode
   {
        public AccountTreeNode first;
        public AccountTreeNode last;
        public int level;

        public GroupListNode(AccountTreeNode first, AccountTreeNode last, int level)
        {
            this.first = first;
            this.last = last;
            this.level = level;
        }
    }
    
}
