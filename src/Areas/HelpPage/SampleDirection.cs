/*
 * Marks whether a help-page sample belongs to a request or a response.
 */
namespace FootballPredictions.Areas.HelpPage
{
    public enum SampleDirection
    {
        Request,
        Response
    }
}
