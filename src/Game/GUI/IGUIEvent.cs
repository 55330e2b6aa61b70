// 询问界面(QuestionGUI等)的确认/取消处理
public interface IGUIEvent
{
	/// <summary>
	/// Receives the question screen's confirm choice; cancel goes to ProcessCancel.
	/// </summary>
	void ProcessOK();
	void ProcessCancel();
}
