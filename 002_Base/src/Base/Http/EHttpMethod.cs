/*
 * Names the HTTP methods GET, POST, DELETE and OPTION.
 */
namespace Base.Http

{
    public enum EHttpMethod
    {
        GET,
        POST,
        DELETE,
        OPTION
    }
}
