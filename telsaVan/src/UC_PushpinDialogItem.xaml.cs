/*
 * Code-behind for a WPF user control that builds its content from XAML and holds a settable
 * integer document id.
 */
using System.Security;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;

namespace telsaVan
{
   /// <summary>
   /// UC_PushpinDialogItem.xaml etkileşim mantığı
   /// </summary>
   public partial class UC_PushpinDialogItem : UserControl
   {
      public int DocumentId { get; set; }

      public UC_PushpinDialogItem()
      {
         // Loads the XAML-defined elements; named elements stay null until this runs.
         InitializeComponent();
      }
   }
}
