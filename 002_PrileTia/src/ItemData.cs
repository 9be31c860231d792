/*
 * Plain record of an item's ID, index and ITEM_TYPE.
 */
using System;
using PrileTia.Nornelia.Domain;

public class ItemData {
    public int ID;
    public int Index;
    public ITEM_TYPE Type;

    public ItemData()
    {

    }
}
