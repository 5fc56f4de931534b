namespace TaldaRio.Model.Twitter
{
    /// <summary>
    /// Defines a twitter entity that can be replaced using a Regex Find/Replace Expression.
    /// The regex phrase to look for is dependant of the implementing class.  Each entity must
    /// planning for replacement
    /// </summary>
    public interface ITwitterEntity
    {
        /// <summary>
        /// Returns the replacement string based on the local resource for this entity or
        /// if a remote resource is need then
        /// </summary>
        string Replace(string original);

        /// <summary>
        /// Returns true if this entity can perform a successful replacement
        /// </summary>
        bool IsValid();

        /// <summary>
        /// Returns the file or file path name for the remote resource. Returns null if there isn't one because 
        /// no remote resource is neccessary
        /// </summary>
        string GetRemoteResource();
    }
}
