namespace Talvevan.EZZone.UI.Infrastructure.Services {
  using System.Data;
  using System.Data.SqlClient;
  using System.Collections.Generic;
  using System.Threading;
  using System.Windows;
  using System.Linq;
  using global::System;

  using CommonServiceLocator;

  using Talvevan.EZZone.DataSqlConnection;
  using Talvevan.EZZone.UI.Infrastructure.Services;
  using Talvevan.EZZone.UI.Infrastructure.Utility;

  public class ResourceManager : IResourceManager
  {
    /// The key used to store the current culture applied to the UI
    /// The culture key values are two letter ISO language names
    /// en, it, de, etc.
    private string cultureKey;
    public string CultureKey
    {
      get
      {
        // Falls back to "en" when the stored key is not one of the eight cultures. The setter
        // stores its value unchecked and does not reload; LoadTranslationsForCulture both checks
        // and reloads.
        return cultures.ContainsKey(cultureKey)?cultureKey:ENGLISHISOLANGUAGENAME;
      }
      set {
        this.cultureKey = value;
      }
    }
    public string CultureKeyName
    {
      get
      {
        return cultures.ContainsKey(cultureKey)? cultures[cultureKey]:"English";
      }
    }

    /// <value>
    /// Map of language key to displayed name
    /// </value>
    private Dictionary<string, string> cultures;
    private Sql sql;
    private const string PARAMETER = "Parameter";
    private const string VALUE = "Value";
    private const string TEXTENUMERATION = "TextEnumeration";
    /// Translations keyed by text ID. Each inner Dictionary represents a "row"
    /// whose keys are cultures and whose values are the localized text.
    private Dictionary<int, Dictionary<string, string>> translationsByID;
    private Dictionary<string, Dictionary<string, string>> translationsByText;
    private Dictionary<string, int> lookupDictionary = new Dictionary<string, int>();
    private DataSet data = new DataSet();
    private const string ENGLISHISOLANGUAGENAME = "en";

    /// capture a reference, if available, to the service
    /// that deals with user settings
    private readonly IUserSettingsService SettingsService;

    public ResourceManager()
    {
      // The culture keys must match the inner keys built in LoadTranslationsForCulture, because
      // GetValue indexes each row by cultureKey.
      sql = new Sql();
      // this is what hte dropdown lists as a value
      cultures = new Dictionary<string, string>()
      {
        { ENGLISHISOLANGUAGENAME, "English" },
        { "de", "German" },
        { "fr", "French" },
        { "it", "Italian" },
        { "es", "Spanish" },
        { "ja", "Japanese" },
        { "ko", "Korean"},
        { "zh", "Chinese"}
      };      

      // Any failure resolving the settings service is swallowed. SettingsService then stays null,
      // and the thread culture is used instead, e.g. "fr" for fr-CA. ServiceLocatorInstance is
      // virtual and called here, so an override runs before a derived constructor body.
      try
      {
        // try getting settings service from the service locator
        SettingsService = ServiceLocatorInstance<IUserSettingsService>();
      }
      catch (Exception) { }

      if (SettingsService == null) 
      {
        // set culture according to the current culture
        // if no settings service available
        cultureKey = System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;
      }
      else
      {
        // use the culture last used
        cultureKey = SettingsService.Settings.CultureLastUsed;
      }

      // reset to English if not in List
      if (!cultures.ContainsKey(cultureKey))
      {
        // e.g. a "pt" system culture or a saved value outside the list ends up as "en".
        this.cultureKey = ENGLISHISOLANGUAGENAME;
      }
      this.translationsByID = new Dictionary<int, Dictionary<string, string>>();
      this.translationsByText = new Dictionary<string, Dictionary<string, string>>();
      // All eight languages are loaded whatever culture is passed; the argument only sets
      // cultureKey.
      LoadTranslationsForCulture(cultureKey);
    }

  /// <summary>
  /// Gets the text specified using the current culture.
  /// If the text does not exist for that culture, 
  /// get the English default.
  /// </summary>
  /// <param name="key">The ID of the text entry to retrieve</param>
  /// <returns>The text representation in the correct language</returns>
  public string GetValue(int key)
  {
      // use unknown if our requested key isn't in translations
      if (!translationsByID.ContainsKey(key))
      {
        // ID 0 is the fallback row, so the table must contain it or this lookup throws
        // KeyNotFoundException.
        key = 0;
      }
      // check the encironment and return the correct language text
      bool containsCultureKey = translationsByID[key].ContainsKey(cultureKey);
      // An empty or whitespace-only translation falls back to English, e.g. a blank "ja" cell
      // shows the "en" text.
      if (containsCultureKey && translationsByID[key][cultureKey].Trim() != "")
      {
        return translationsByID[key][cultureKey];
      }
      return translationsByID[key][ENGLISHISOLANGUAGENAME];  // This is the default
  }

  /// <summary>
  /// Gets the text specified using the current culture.
  /// If the text does not exist for that culture, 
  /// get the English default.
  /// </summary>
  /// <param name="key">The text enumeration of the text entry to retrieve</param>
  /// <returns>The text representation in the correct language</returns>
  public string GetValue(string key)
  {
      // use unknown if our requested key is null or isn't in translations
      if (key == null || !translationsByText.ContainsKey(key))
      {
        // The eTEXT_UNKNOWN row must be present for this fallback to work.
        key = "eTEXT_UNKNOWN";
      }
      // check the encironment and return the correct language text
      bool containsCultureKey = translationsByText[key].ContainsKey(cultureKey);
      if (containsCultureKey && translationsByText[key][cultureKey].Trim() != "")
      {
        return translationsByText[key][cultureKey];
      }
      return translationsByText[key][ENGLISHISOLANGUAGENAME];  // This is the default
  }

  /// <summary>
  /// Gets the numeric value of a text enum for using as a device property value index
  /// </summary>
  /// <param name="key">The text to lookup and convert to the numeric equivalent</param>
  /// <returns>The numeric equivalent of this Text ENumeration</returns>
    public int LookUpNumericValue(string key)
    {
      // use unknown if our requested key is null or isn't in translations
      if ((key == null) || !translationsByText.ContainsKey(key))
         key = "eTEXT_UNKNOWN";

      // lookupDictionary and translationsByText are filled together, so any key that passed the
      // check above is present here.
      return lookupDictionary[key];
    }

    /// <summary>
    /// Loads all translations from the translation table into the dictionaries
    /// </summary>
    /// <param name="newCultureKey">The culture key to load resources for</param>
    public void LoadTranslationsForCulture(string newCultureKey)
    {
      try
      {
        // An unknown culture returns without changing cultureKey or the loaded data.
        if (!this.cultures.ContainsKey(newCultureKey))
        {
          return;
        }
        // The table is read before the dictionaries are cleared, so a query that fails keeps the
        // translations loaded before.
        this.cultureKey = newCultureKey;
        // load the translation table
        data = sql.GetTranslations("WatbusText");
        // clear before we reload
        this.translationsByID.Clear();
        this.translationsByText.Clear();
        lookupDictionary.Clear();

        // get the name of the text resource for the applied culture
        string cultureName = this.cultures[newCultureKey];

        // Column layout: 1 is the numeric ID, 2 the text enumeration key, and 4 to 11 the
        // translations in the order en, de, fr, it, es, ja, ko, zh.
        foreach (DataRow row in data.Tables[0].Rows)
        {
          int tableId = Convert.ToInt32(row[1]);
          string resKey = row[2].ToString();

          // Rows with ID -1 or an empty key are skipped.
          if (tableId != -1 
              && resKey != string.Empty)
          {
            // inner dictionary
            Dictionary<string, string> rowDict = new Dictionary<string, string>();
            // add columnName and a value with the current row's value
            // for that column
            if (!rowDict.ContainsKey("en"))
              rowDict.Add("en", row[4].ToString());
            if (!rowDict.ContainsKey("de"))
              rowDict.Add("de", row[5].ToString());
            if (!rowDict.ContainsKey("fr"))
              rowDict.Add("fr", row[6].ToString());
            if (!rowDict.ContainsKey("it"))
              rowDict.Add("it", row[7].ToString());
            if (!rowDict.ContainsKey("es"))
              rowDict.Add("es", row[8].ToString());
            if (!rowDict.ContainsKey("ja"))
              rowDict.Add("ja", row[9].ToString());
            if (!rowDict.ContainsKey("ko"))
              rowDict.Add("ko", row[10].ToString());
            if (!rowDict.ContainsKey("zh"))
              rowDict.Add("zh", row[11].ToString());

            // add the inner dictionary for both the tableId and the resKey,
            // and map the resKey to its tableId
            this.translationsByID[tableId] = rowDict;
            // Both maps share the same inner dictionary. A repeated ID or key takes the later
            // row, and the load goes on.
            this.translationsByText[resKey] = rowDict;
            this.lookupDictionary[resKey] = tableId;
          }
        }
      }
      catch (Exception ex)
      {
        // Load failures are never rethrown; they are logged when Model.Logger is set, and shown.
        if (Talvevan.EZZone.Model.Model.Logger != null)
        {
          Talvevan.EZZone.Model.Model.Logger.Log(String.Format("**** ResourceManager.LoadTranslationsForCulture() Exception: {0} \nConnection String: {1} ****", ex.Message.ToString(), sql.ConnString), Talvevan.EZZone.Model.LoggerCategory.Exception);
        }
        // A missing LocalDB is recognized by the SqlClient connection error text.
        if (ex.Message.ToString().Contains("A network-related or instance-specific error occurred while establishing a connection to SQL"))
        {
          MessageBox.Show("COMPOSER cannot run because Microsoft SQL Server 2016 SP1 Express LocalDB in not installed on this computer.\nReinstall COMPOSER to install this required component.", "Application Exception", MessageBoxButton.OK, MessageBoxImage.Hand);
        }
        else
        {
          MessageBox.Show(ex.Message.ToString(), "Application Exception", MessageBoxButton.OK, MessageBoxImage.Hand);
        }
      }
    }

    /// <summary>
    /// Gets an instance of the requested service from the service locator.
    /// </summary>
    /// <typeparam name="T">The service type</typeparam>
    /// <returns>The service instance</returns>
    protected virtual T ServiceLocatorInstance<T>() where T : class
    {
      return ServiceLocator.Current.GetInstance<T>();
    } 
  }
}
