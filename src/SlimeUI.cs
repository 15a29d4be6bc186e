/// <summary>
/// One entry of the slime collection.
/// </summary>
public class SlimeUI {
	public string name;
	public string uuid;
	// Saved by the player (a file under persistentDataPath), so it may be deleted.
	public bool IsDeleteable;

	public SlimeUI(string name, string uuid, bool isDeleteable) {
		this.name = name;
		this.uuid = uuid;
		this.IsDeleteable = isDeleteable;
	}
}
