/*
 * Turns a status text into an icon path for a one-way WPF binding: the text is looked up through
 * MdaCommand.Instance.ledErrorMapping, and the category found there picks a file name. Four
 * categories give a path under \icons\icon\ ending in _ic.png. Any other category, and null or
 * empty input, gives DependencyProperty.UnsetValue, so the binding uses its fallback or the
 * property's default. Converting back is not supported.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;

namespace mdaTool.style
{
    public class CustomImageErrorWarningConverter : System.Windows.Data.IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null and empty text skip the lookup: null passes the first test, since it is unequal
            // to "", but fails the null test.
            if ((string)value != "" && value != null)
            {
                string img = GetImageName((string)value);
                if (img != "")
                {
                    // Example: the category "fanerror" gives \icons\icon\fanerror_ic.png.
                    return @"\icons\icon\" + img;
                }
                else
                {
                    return DependencyProperty.UnsetValue;
                }
            }
            else
            {
                return DependencyProperty.UnsetValue;
            }
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        
        private string GetImageName(string text)
        {
            string imgFileName = "";

            // The switch tests the mapped category, not the incoming text; "N/A", "None" and
            // unlisted categories all leave the name empty.
            switch (MdaCommand.Instance.ledErrorMapping[text])
            {
                case "N/A":
                    break;
                case "None":
                    break;
                case "systemerror":
                    imgFileName = "systemerror" + "_ic.png";
                    break;
                case "lamperror":
                    imgFileName = "lamperror" + "_ic.png";
                    break;
                case "fanerror":
                    imgFileName = "fanerror" + "_ic.png";
                    break;
                case "temperror":
                    imgFileName = "temperror" + "_ic.png";
                    break;
                default:
                    imgFileName = "";
                    break;
            }
            return imgFileName;
        }
    }
}
