/// <summary>
/// One line of helper.txt: a set's short file name and the sound IDs at its four sites.
/// </summary>
public class helper_t
{
	public string ShortfileName;
	public string SoundID1;
	public string SoundID2;
	public string SoundID3;
	public string SoundID4;
}
