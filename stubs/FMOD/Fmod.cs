// Stand-in for FMOD's core C# API (namespace FMOD, fmod.cs), not the real library: the result
// codes (FMOD's own numbers), vectors and the channel group the mod reads an event's audibility from.
namespace FMOD;

public enum RESULT : int
{
    OK = 0,
    ERR_INVALID_HANDLE = 30,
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
    public VECTOR forward;
    public VECTOR up;
}

/// <summary>FMOD's handle to native UTF-8 text; here it holds the string.</summary>
public struct StringWrapper
{
    private readonly string _text;

    internal StringWrapper(string text) { _text = text; }

    public static implicit operator string(StringWrapper wrapper) => wrapper._text ?? "";
}

/// <summary>The mixer group of one event instance (got from EventInstance.getChannelGroup).</summary>
public struct ChannelGroup
{
    internal FMOD_StudioSystem.Sound Sound;

    /// <summary>How loud the instance is heard, 0..: see FMOD_StudioSystem.Sound.Audibility.</summary>
    public RESULT getAudibility(out float audibility)
    {
        audibility = Sound.Audibility;
        return RESULT.OK;
    }
}
