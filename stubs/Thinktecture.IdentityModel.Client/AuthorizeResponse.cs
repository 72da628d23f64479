// Stand-in for Thinktecture.IdentityModel.Client, which no registry serves. Only the type that the
// program uses is here, and it hands on to IdentityModel's AuthorizeResponse, which parses the
// callback address of an authorize request (code, state, error and the rest).
namespace Thinktecture.IdentityModel.Client
{
    public class AuthorizeResponse : global::IdentityModel.Client.AuthorizeResponse
    {
        public AuthorizeResponse(string raw)
            : base(raw)
        {
        }
    }
}
