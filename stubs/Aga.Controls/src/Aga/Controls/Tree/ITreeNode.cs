// Stands in for Aga.Controls.Tree.ITreeNode (not served); the code uses it only as the type of a tree's root node.
namespace Aga.Controls.Tree
{
	public interface ITreeNode
	{
	}
}
