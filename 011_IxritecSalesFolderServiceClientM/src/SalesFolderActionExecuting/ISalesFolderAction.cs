/*
 * Describes one action: the string and int extras it requires, the work it runs against an Intent,
 * and how a failure becomes end broadcast info.
 */
using System;
using Android.Content;
using Android.OS;
using Java.IO;

namespace Ixritec.SalesFolderService.Client.MonoAndroid.SalesFolderActionExecuting
{
    public interface ISalesFolderAction
    {
        string[] GetStringMandatoryParamsNames();
        string[] GetIntMandatoryParamsNames();
        EndBroadcastInfo Execute(Intent intent);
        EndBroadcastInfo HandleError(Exception exception, Intent intent);
    }
}
