// Stand-in for the Facebook SDK for Unity (Facebook.Unity): plain result objects of the calls.
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Facebook.Unity
{
    public interface IResult
    {
        string Error { get; }

        IDictionary<string, object> ResultDictionary { get; }

        string RawResult { get; }

        bool Cancelled { get; }
    }

    public interface IGraphResult : IResult
    {
        Texture2D Texture { get; }
    }

    public interface ILoginResult : IResult
    {
    }

    public interface IAppLinkResult : IResult
    {
        string Url { get; }
    }

    public interface IAppRequestResult : IResult
    {
        IEnumerable<string> To { get; }
    }

    public interface IShareResult : IResult
    {
    }

    public interface IAppInviteResult : IResult
    {
    }

    // One answer for every kind of call; ResultDictionary holds Dictionary<string, object>,
    // List<object>, long and string values, as the SDK's JSON parser gives them.
    internal class Result : IGraphResult, ILoginResult, IAppLinkResult, IAppRequestResult, IShareResult, IAppInviteResult
    {
        internal Result(Dictionary<string, object> answer)
        {
            ResultDictionary = answer;
            // RawResult here is the answer dictionary serialized again by Json.NET, so it is
            // compact JSON of these values, whereas in the Facebook SDK it is the text the
            // platform returned.
            RawResult = JsonConvert.SerializeObject(answer);
        }

        public string Error { get; private set; }

        public IDictionary<string, object> ResultDictionary { get; private set; }

        public string RawResult { get; private set; }

        public bool Cancelled { get; private set; }

        public Texture2D Texture { get; internal set; }

        public string Url { get; internal set; }

        public IEnumerable<string> To { get; internal set; }

        internal static Result Cancel()
        {
            Result result = new Result(new Dictionary<string, object> { { "cancelled", true } });
            result.Cancelled = true;
            return result;
        }

        internal static Result Fail(string message)
        {
            Result result = new Result(new Dictionary<string, object>
            {
                { "error", new Dictionary<string, object> { { "message", message }, { "type", "OAuthException" }, { "code", 100L } } }
            });
            result.Error = message;
            return result;
        }
    }
}
