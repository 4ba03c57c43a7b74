namespace Infralution.Licensing.WPF
{
   /// <summary>
   /// The type of text encoding used for a Challenge or Validation Code
   /// </summary>
   internal enum TextEncoding
   {
      /// <summary>
      /// Hex encoded text
      /// </summary>
      Hex,

      /// <summary>
      /// Base 32 encoded text
      /// </summary>
      Base32
   }
}
