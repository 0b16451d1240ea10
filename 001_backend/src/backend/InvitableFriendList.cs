namespace backend
{
    /// <summary>
    /// One page of invitable friends, with the Graph links to the pages around it.
    /// </summary>
    public class InvitableFriendList
    {
        public InvitableFriend[] invitableFriends;
        public string nextUrl;
        public string prevUrl;

        public InvitableFriend this[int index]
        {
            get { return invitableFriends[index]; }
        }
    }
}
