/*
 * Holds a title and an observable list of category names for binding. AddCategories appends names
 * in the given order, keeping any duplicates and existing entries.
 */
using Microsoft.Practices.Prism.Commands;
using Unity;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using Talvevan.EZZone.Model;
using Talvevan.EZZone.Model.FunctionBlocks;
using Talvevan.EZZone.UI.Infrastructure.Events;

namespace Talvevan.EZZone.UI.Infrastructure.ViewModels
{
    public class UpperCategoryViewModel : ViewModelBase
    {
        #region Constructor
        const string ISSELECTED = "IsSelected";
        /// <summary>
        /// Starts empty in the constructor and is only added to. Being an ObservableCollection,
        /// each Add notifies bound views.
        /// </summary>
        private ObservableCollection<String> categories;
        /// <summary>
        /// Gets sthe categories.
        /// </summary>
        public ObservableCollection<String> Categories
        {
            get { return categories; }
            private set { categories = value; }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="UpperCategoryViewModel"/> class.
        /// </summary>
        public UpperCategoryViewModel(IUnityContainer container, string title)
            : base(container)
        {
            this.Title = title;
            Categories = new ObservableCollection<String>();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Appends each item one at a time, so bound views get one change notification per name.
        /// </summary>
        public void AddCategories(IEnumerable<string> categories)
        {
            // Throws when the sequence is null. An empty sequence leaves the list unchanged.
            if (categories == null)
            {
                throw new ArgumentNullException("categories");
            }
            foreach (var item in categories)
            {
                Categories.Add(item);
            }
        }
        #endregion
    }
}
