/*
 * Chooses a data template for a MemberViewModel by its member's type: StringTemplate for
 * MemberType.String and NumberTemplate for MemberType.Value.
 */
using System.Windows;
using System.Windows.Controls;
using Talvevan.EZZone.Model;
using Talvevan.EZZone.UI.Infrastructure.ViewModels;

namespace Talvevan.EZZone.UI.Infrastructure.TemplateSelectors
{
    public class RangeTemplateSelector : DataTemplateSelector
    {
        public DataTemplate NumberTemplate { get; set; }
        public DataTemplate StringTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            MemberViewModel model = item as MemberViewModel;
            if (model != null)
            {
                IMember member = model.Member;
                if (member.Type == MemberType.String)
                {
                    return StringTemplate;
                }
                if (member.Type == MemberType.Value)
                {
                    return NumberTemplate;
                }
            }
            // Any other item or member type gets a new, empty DataTemplate instead of null.
            return new DataTemplate();
        }
    }
}
