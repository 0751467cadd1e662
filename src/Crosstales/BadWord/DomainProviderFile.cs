using System.IO;
using System.Xml.Serialization;
using UnityEngine;

namespace Crosstales.BadWord
{
   /// <summary>File base for the domain/TLD list.</summary>
   public class DomainProviderFile : DomainProvider
   {
      #region Variables

      /// <summary>Defined badword-resources.</summary>
      public DomainFile[] Resources;

      /// <summary>File path for the current Windows platform.</summary>
      public string FilePathWindows = string.Empty;

      /// <summary>File path for the current OSX platform.</summary>
      public string FilePathOSX = string.Empty;

      /// <summary>File path for the current Linux platform.</summary>
      public string FilePathLinux = string.Empty;

      /// <summary>File path for the current platform.</summary>
      private string filePath = string.Empty;

      #endregion


      #region Implemented methods

      /// <summary>Loads the list from file.</summary>
      public override void Load()
      {
         // Loading never reads Resources or any file path; it always ends with this warning,
         // whatever the platform, so callers get no list back from this provider.
         Debug.LogWarning("The current platform is not supported!");
      }

      /// <summary>Saves the list to file.</summary>
      public override void Save()
      {
         // Saving writes nothing and only logs this warning, so changes to the list are not
         // persisted.
         Debug.LogWarning("Save not implemented!");
      }

      #endregion

   }
}
