// Stand-in for icanhazip.com (part of stubs/BankServers): answers the caller's own address.
namespace BankServers
{
    /// <summary>
    /// icanhazip.com: answers the caller's own address.
    /// </summary>
    public class PublicIpHandler : HostHandler
    {
        public override void Handle(Request request, Response response)
        {
            response.ContentType = "text/plain";
            response.Text(request.RemoteAddress + "\n");
        }
    }
}
