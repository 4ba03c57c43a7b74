namespace Infralution.Licensing.WPF
{
   /// <summary>
   /// Error handler delegate - used to display or report errors
   /// </summary>
   /// <param name="errorMsg"></param>
   public delegate void ErrorHandler( string errorMsg, string caption = "ERROR");
}
