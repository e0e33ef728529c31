namespace Interfaces.DB
{
    /// <summary>
    /// Maps dispenser cells to products; AddProduct returns a nullable id.
    /// </summary>
    public interface IDBDispenserManager
    {
        Garvifen.BusinessObjects.DispenserProduct GetCellProduct(int cell);

        int? AddProduct(int value);

        void UpdateDispenserCell(int cell, int productId);
    }
}
