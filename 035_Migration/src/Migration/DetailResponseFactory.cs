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
        /// <summary>
        /// Reports success when either an IPv4 or an IPv6 address is present, and failure only when
        /// both are null or empty.
        /// </summary>
        public static MimeLio.Network.Out.DetailResponse CreateDetailResponse()
        {
            MimeLio.Network.Out.DetailResponse response = new MimeLio.Network.Out.DetailResponse
            {
                Ipv4 = new Ipv4Detail(),
                Ipv6 = new Ipv6Detail()
            };
            NetworkRequest request = NetworkRequestBuilder.Build();
            if (string.IsNullOrEmpty(request.Ipv4.Address))
            {
                if (string.IsNullOrEmpty(request.Ipv6.Address))
                {
                    response.ErrorCode = MimeLio.Network.Out.ErrorCode.NoNetworkConnection;
                    // Returns early with only the empty detail objects, so no address fields are
                    // copied.
                    response.Message = SystemCheckMessages.Messages[ErrorCode.NoNetworkConnection].ToString();
                    response.Success = false;
                    return response;
                }
            }
            // Reached when at least one address exists. The other family's fields are copied as
            // they are, even if empty.
            response.ErrorCode = MimeLio.Network.Out.ErrorCode.None;
            response.Message = SystemCheckMessages.Messages[ErrorCode.ConnectedToNetwork].ToString();
            response.Ipv4.Address = request.Ipv4.Address;
            response.Ipv6.Address = request.Ipv6.Address;
            response.Ipv4.SubnetMask = request.Ipv4.SubnetMask;
            response.Ipv6.PrefixLength = request.Ipv6.PrefixLength;
            response.Ipv6.Gateway = request.Ipv6.Gateway;
            response.Success = true;
            return response;
        }
    }
}
