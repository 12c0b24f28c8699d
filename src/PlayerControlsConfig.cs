/// <summary>
/// Bundles input binding names as strings: four directions, jump, dash and run, plus eight action
/// slots. The constructor requires the first seven and defaults every action slot to an empty
/// string, so an unused action reads as empty rather than null. All fields stay public and can be
/// changed after construction.
/// </summary>
public class PlayerControlsConfig
{
    public string Up;
    public string Down;
    public string Left;
    public string Right;
    public string Jump;
    public string Dash;
    public string Run;
    public string Action1;
    public string Action2;
    public string Action3;
    public string Action4;
    public string Action5;
    public string Action6;
    public string Action7;
    public string Action8;

    public PlayerControlsConfig(string up, string down, string left, string right, string jump, string dash, string run, string action1 = "", string action2 = "", string action3 = "", string action4 = "", string action5 = "", string action6 = "", string action7 = "", string action8 = "")
    {
        this.Up = up;
        this.Down = down;
        this.Left = left;
        this.Right = right;
        this.Jump = jump;
        this.Dash = dash;
        this.Run = run;
        this.Action1 = action1;
        this.Action2 = action2;
        this.Action3 = action3;
        this.Action4 = action4;
        this.Action5 = action5;
        this.Action6 = action6;
        this.Action7 = action7;
        this.Action8 = action8;
    }
}
