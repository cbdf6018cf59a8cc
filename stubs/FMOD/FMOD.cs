// Stand-in for FMOD's core namespace: result codes and the Debug type (an alias target in the game).
namespace FMOD
{
    public enum RESULT { OK, ERR_EVENT_NOTFOUND, ERR_INVALID_HANDLE }

    public struct Debug { }
}
