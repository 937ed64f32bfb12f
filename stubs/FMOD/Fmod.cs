// Stand-in for FMOD's core C# API (namespace FMOD, fmod.cs), not the real library: the result
// codes, vectors and the channel group the mod reads an event's audibility from. The numbers of
// RESULT are FMOD's own.
namespace FMOD;

public enum RESULT : int
{
    OK = 0,
    ERR_INVALID_HANDLE = 30,
    ERR_INVALID_PARAM = 31,
    ERR_EVENT_NOTFOUND = 74,
}

public struct VECTOR
{
    public float x;
    public float y;
    public float z;
}

public struct ATTRIBUTES_3D
{
    public VECTOR position;
    public VECTOR velocity;
    public VECTOR forward;
    public VECTOR up;
}

/// <summary>FMOD's handle to native UTF-8 text; here it holds the string.</summary>
public struct StringWrapper
{
    private readonly string _text;

    internal StringWrapper(string text) { _text = text; }

    public static implicit operator string(StringWrapper wrapper) => wrapper._text ?? "";

    public override string ToString() => this;
}

/// <summary>The mixer group of one event instance (got from EventInstance.getChannelGroup).</summary>
public struct ChannelGroup
{
    internal FMOD_StudioSystem.Sound Sound;

    /// <summary>
    /// How loud the instance is heard, 0..: see FMOD_StudioSystem.Sound.Audibility.
    /// ERR_INVALID_HANDLE once the instance is released.
    /// </summary>
    public RESULT getAudibility(out float audibility)
    {
        audibility = 0f;
        if (Sound == null || Sound.Released) return RESULT.ERR_INVALID_HANDLE;
        audibility = Sound.Audibility;
        return RESULT.OK;
    }
}
