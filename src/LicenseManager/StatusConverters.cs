/*
 * Two one-way WPF value converters turn an AuthenticationStatus into a brush for a status cell.
 * The background converter gives one opaque colour for Active and light grey otherwise, and the
 * foreground converter gives black for Active and gray otherwise. Null, or a value of any other
 * type, counts as not active.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Media;

using Infralution.Licensing;

namespace LicenseManager
{
   /// <summary>
   /// Converter for the status cells
   /// </summary>
   public class StatusBGConverter : IValueConverter
   {
      public StatusBGConverter()
      {
      }

      #region IValueConverter Members

      public object Convert(object value, Type targetType, 
                              object parameter, CultureInfo culture)
      {
         bool success = false; 
         try
         {
            // Null or a value that is not an AuthenticationStatus makes this cast throw; the catch
            // below swallows it, so success stays false.
            success = ((AuthenticationStatus) value == AuthenticationStatus.Active);
         }
         catch (Exception)
         {
            ;   // ignore exception
         }
         // A new brush is built on every call, and alpha 255 makes both colours fully opaque.
         return new SolidColorBrush(success ? Color.FromArgb(255, 255, 197, 132) : Color.FromArgb(255, 240, 240, 240));
      }

      /// <summary>
      /// Convert back not indicated
      /// </summary>
      /// <param name="value"></param>
      /// <param name="targetType"></param>
      /// <param name="parameter"></param>
      /// <param name="culture"></param>
      /// <returns></returns>
      public object ConvertBack(object value, Type targetType,
                              object parameter, CultureInfo culture)
      {
         // Only one-way bindings can use this converter, since writing a cell value back throws.
         throw new NotSupportedException();
      }

      #endregion

   }

   /// <summary>
   /// Converter for the status cells
   /// </summary>
   public class StatusFGConverter : IValueConverter
   {
      public StatusFGConverter()
      {
      }

      #region IValueConverter Members

      public object Convert(object value, Type targetType,
                              object parameter, CultureInfo culture)
      {
         bool success = false; 
         try
         {
            success = ((AuthenticationStatus) value == AuthenticationStatus.Active);
         }
         catch (Exception)
         {
            ;   // ignore exception
         }
         // The test matches the background converter, so text and fill always agree on what counts
         // as active.
         return new SolidColorBrush(success ? Colors.Black : Colors.Gray);
      }

      /// <summary>
      /// Convert back not indicated
      /// </summary>
      /// <param name="value"></param>
      /// <param name="targetType"></param>
      /// <param name="parameter"></param>
      /// <param name="culture"></param>
      /// <returns></returns>
      public object ConvertBack(object value, Type targetType,
                              object parameter, CultureInfo culture)
      {
          throw new NotSupportedException();
      }

      #endregion

   }
}
