/*
 * Builds a DetailResponse that reports network connectivity from the addresses returned by
 * NetworkRequestBuilder.Build(). The response carries a failure code, a message from
 * SystemCheckMessages and a status flag.
 */
using System.Drawing.Imaging;
using System.Diagnostics.CodeAnalysis;
using System.Security.Principal;
using System.Drawing.Drawing2D;
using System.Timers;
using CalvaDex;
using MimeLio;
using System.Runtime.InteropServices;


namespace Migration
{
    public static class DetailResponseFactory
    {
        public static MimeLio.Network.Out.DetailResponse CreateDetailResponse()
        {
            MimeLio.Network.Out.DetailResponse response = new MimeLio.Network.Out.DetailResponse();
            NetworkRequest request = NetworkRequestBuilder.Build();
            // The no-connection response is chosen only when both the IPv4 and IPv6 addresses are
            // null or empty, so either address alone counts as connected.
            if (string.IsNullOrEmpty(request.Ipv4.Address))
            {
                if (string.IsNullOrEmpty(request.Ipv6.Address))
                {
                    response.FailureCode = (int)ErrorCode.NoNetworkConnection;
                    response.Details = SystemCheckMessages.Messages[ErrorCode.NoNetworkConnection].ToString();
                    response.NetworkStatus = false;
                    return response;
                }
            }
            // A failure code of 0 marks a connected result.
            response.FailureCode = 0;
            response.Details = SystemCheckMessages.Messages[ErrorCode.ConnectedToNetwork].ToString();
            response.NetworkStatus = true;
            return response;
        }
    }
}
