/// <summary>
/// Answer of a social call. Code 10 means success; the failure codes are SocialWorker's and the
/// adapters' own (0 init failed, 9 auth failed, -11 API error, -12 timeout, -13 cancel, -99 no
/// internet, -101 user cancel, -1 no adapter for the network).
/// </summary>
public class BaseResponse
{
    public int Code;
    public string Text;
}
