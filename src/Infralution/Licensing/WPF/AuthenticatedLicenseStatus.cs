namespace Infralution.Licensing.WPF
{
   /// <summary>
   /// The status of an authenticated license
   /// </summary>
   internal enum AuthenticatedLicenseStatus
   {
      /// <summary>
      /// Not yet validated
      /// </summary>
      Unvalidated,

      /// <summary>
      /// The certificate is unauthenicated
      /// </summary>
      Unauthenticated,

      /// <summary>
      /// Valid
      /// </summary>
      Valid,

      /// <summary>
      /// Expired
      /// </summary>
      Expired,

      /// <summary>
      /// Wrong computer for the license
      /// </summary>
      InvalidComputer,

      /// <summary>
      /// Wrong product for the license
      /// </summary>
      InvalidProduct,

      /// <summary>
      /// Invalid key 
      /// </summary>
      InvalidKey,

      /// <summary>
      /// Invalid signature
      /// </summary>
      InvalidSignature

   }
}
