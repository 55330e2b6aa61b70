/// <summary>
/// Plain data record for one chapter. It has no behaviour of its own.
/// </summary>
public class ChapterState
{
	public long refid;				//id
	public EChapterState state;		//状态 
	public bool hadGetAward;		//是否领取了奖励 
}
