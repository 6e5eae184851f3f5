namespace GALVONIA.WelraNor.Hermes.Forms
{
    /// <summary>
    /// Gererates hermes IDs
    /// Is used by the hermes resource manager.
    /// </summary>
    internal interface IIDProvider
    {
        /// <summary>
        /// Gets or sets the language for which IDs are provided.
        /// All IDs after changing the language will only be unique for the new language.
        /// </summary>
        /// <value>
        /// The language.
        /// </value>
        string Language
        {
            // Changing the language starts a new id space.
            get;
            // Ids are unique only within the current language.
            set;
        }

        /// <summary>
        /// Allocates a new id.
        /// </summary>
        /// <returns></returns>
        int AllocateID();

        /// <summary>
        /// Tries to allocate the passed id.
        /// </summary>
        /// <param name="id">The id to marks as used</param>
        /// <returns>true if id available, otherwise false</returns>
        bool AllocateID(int id);

        /// <summary>
        /// Determines whether the specified id is available.
        /// </summary>
        /// <param name="id">The id to check.</param>
        /// <returns>
        ///   <c>true</c> if the specified id is available; otherwise, <c>false</c>.
        /// </returns>
        bool CheckIDAvailable(int id);

        /// <summary>
        /// Marks an id as used.
        /// </summary>
        /// <param name="id">The id.</param>
        void MarkID(int id);

        /// <summary>
        /// Releases all marked IDs without freeing allocated ids.
        /// </summary>
        void ReleaseMarkedIDs();
    }
}
