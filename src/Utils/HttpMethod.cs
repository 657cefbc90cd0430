/*
 * The HTTP verbs a request can report; POSTFORM is listed separately from POST.
 */
namespace Melvevan.WeatherRadar.Utils
{
    /// <summary>
    /// 表示http方法
    /// </summary>
    public enum HttpMethod
    {
        GET,
        POST,
        POSTFORM,
        DELETE
    }
}
