/*
 * Tells whether an Upload_Blob row already uses the given storage file name.
 */
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Infrastructure
{
   public class UploadBlob
   {
      private const string CheckFileNameStatement = @"
         select 1
         from Upload_Blob
         where BT_StorageFileName = @fileName";

      public static bool CheckIfExists(string fileName)
      {
         using (var dbReader = DatabaseContext.Current.Database.ExecuteQueryTopOne(CheckFileNameStatement,
                   true, 
                   new DbStringParameter("fileName", fileName, true)))
         {
            // The query selects a constant, so only whether a row came back matters: a null reader
            // means no match.
            return dbReader != null;
         }
      }
   }
}
