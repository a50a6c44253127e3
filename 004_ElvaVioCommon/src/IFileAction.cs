/*
 * Contract for an operation that runs against a single file given by its path.
 */
namespace ElvaVio.Common
{
    public interface IFileAction
    {
        void Execute(string filePath);
    }
}
