/*
 * Builds the GetFacebookUser request, which sends the Facebook id alone under fb_id and no player
 * id.
 */
using System;

namespace backend 
{
    public class GetFacebookUser : Request
    {
        public struct Params
        {
            public string facebookID;
        }

        public GetFacebookUser(GetFacebookUser.Params args, Action<Response> response) : base(response) 
        {
            this.apiParameters["fb_id"] = args.facebookID;
        }

        public override MessageType Type
        {
            get
            {
                return MessageType.GetFacebookUser;
            }
        }
    }
}
