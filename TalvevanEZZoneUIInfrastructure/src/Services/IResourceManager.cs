namespace Talvevan.EZZone.UI.Infrastructure.Services
{
    /// <summary>                                                                   
    /// IResourceManager                                                    
    /// </summary>                                                                  
    public interface IResourceManager
    {
        /// <summary>
        /// Gets or sets the current culture key.
        /// </summary>
        /// <value>The culture key.</value>
        string CultureKey { get; set; }

        /// <summary>
        /// Gets the language of the sys resource.
        /// </summary>
        /// <value>The language of the sys resource.</value>
        string CultureKeyName { get; }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>A string representation of the requested key.</returns>
        string GetValue(int key);

        /// <summary>
        /// String-keyed overload of GetValue(int). LookUpNumericValue takes the same kind of string
        /// key but returns an int instead of text.
        /// </summary>
        string GetValue(string key);

        /// <summary>
        /// Looks up the numeric value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        int LookUpNumericValue(string key);

        /// <summary>
        /// Loads the translations.
        /// </summary>
        void LoadTranslationsForCulture(string newCultureKey);
    }
}
