/*
 * Saves position as PositionSaver does, first creating empty position data if none exists yet.
 */
using PixelCrushers;
using UnityEngine;

public class DragonSaver : PositionSaver
{
    public override string RecordData()
    {
        if (m_data == null) m_data = new PositionData();
        return base.RecordData();
    }
}
