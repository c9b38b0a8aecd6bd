/*
 * Registers an attached string property, AccountName, that any DependencyObject can carry, with
 * static get and set helpers; an object that was never set reads back the empty-string default.
 */
using System.Windows;

namespace OctoIsBusyApp.Component
{
    public class TabProps
    {
        public static readonly DependencyProperty AccountNameProperty = DependencyProperty.RegisterAttached(
            "AccountName", typeof(string), typeof(TabProps), new PropertyMetadata(string.Empty));

        public static string GetAccountName(DependencyObject obj)
        {
            return (string)obj.GetValue(AccountNameProperty);
        }

        public static void SetAccountName(DependencyObject obj, string value)
        {
            obj.SetValue(AccountNameProperty, value);
        }
    }
}
