/*
 * Value type holding profile fields; it has no loading status, so only default values (null
 * strings, zero numbers) show an unfilled profile.
 */
namespace Analytics
{
    public struct ATMFacebookProfile 
    {
        public string Id;
        public string FirstName;
        public string LastName;
        public int Age;
        public string Birthday;
        public int Year;
        public string Email;
        public string Gender;
        public string Locale;
        public string ThirdPartyID;
        public float TimeZone;
        public string TokenForBusiness;
        public string UpdatedTime;
        public int TotalFriends;
    }
}
