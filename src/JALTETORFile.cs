/*
 * Base for file types that carry a file name and read and write themselves.
 */
namespace ValleVik
{
    public abstract class JALTETORFile
    {
        public string filename;

        public abstract void ReadFile();

        public abstract void WriteFile();
    }
}
