// Stand-in for the loop type of DOTween and Spritedow (one global enum, so files importing both libraries see one name).
public enum LoopType { Restart, Yoyo, Incremental }
