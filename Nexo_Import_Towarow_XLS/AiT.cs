namespace Nexo_Import_Towarow_XLS.AiT
{
    /// <summary>
    /// A warehouse in the order filter; Id -1 stands for all warehouses.
    /// </summary>
    public class Magazyn
    {
        public int Id { get; set; }
        public string Symbol { get; set; }
    }

    /// <summary>
    /// An order status in the order filter; IdNexo is the status id in nexo, -1 for any status.
    /// </summary>
    public class StatusDokumentu
    {
        public int Id { get; set; }
        public string Nazwa { get; set; }
        public int IdNexo { get; set; }
    }
}
