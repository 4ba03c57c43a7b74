namespace Infralution.Licensing
{
   /// <summary>
   /// Indicates the status of the authenticated license
   /// </summary>
   public enum AuthenticationStatus
   {
      /// <summary>
      /// Active
      /// </summary>
      Active,

      /// <summary>
      /// Deauthenticated
      /// </summary>
      Deauthenticated,

      /// <summary>
      /// Deactivated
      /// </summary>
      Deactivated
   }
}
