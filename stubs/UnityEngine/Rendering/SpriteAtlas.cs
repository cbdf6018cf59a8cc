// Stand-in for Unity's SpriteAtlas: GetSprite answers a blank sprite of that name, the same one each time, of the atlas's sprite size (its JSON asset's spriteSize).
using System.Collections.Generic;

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        private readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();
        [SerializeField] private Vector2 spriteSize;

        public Sprite GetSprite(string name)
        {
            if (!sprites.TryGetValue(name, out Sprite s)) sprites[name] = s = new Sprite { name = name, rect = new Rect(Vector2.zero, spriteSize) };
            return s;
        }
    }
}
