namespace backend
{
    /// <summary>
    /// A Facebook friend who can be invited to the game.
    /// </summary>
    public class InvitableFriend
    {
        public string id;
        public string name;
        public string pictureUrl;

        public InvitableFriend(string id, string name, string pictureUrl)
        {
            this.id = id;
            this.name = name;
            this.pictureUrl = pictureUrl;
        }
    }
}
