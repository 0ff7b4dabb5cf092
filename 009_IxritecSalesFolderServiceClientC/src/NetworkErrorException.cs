/*
 * Message-only exception for network transfers, used when a download comes up short.
 */
using System;

namespace Ixritec.SalesFolderService.Client.Core
{
    public class NetworkErrorException: Exception
    {
        public NetworkErrorException(string message) : base(message)
        {
        }
    }
}
