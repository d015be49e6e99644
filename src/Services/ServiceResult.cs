namespace DalviTec.Services
{
    /// <summary>
    /// The answer of one service call: IsOK is false when the call failed, and Result then keeps
    /// its default value.
    /// </summary>
    public class ServiceResult<T>
    {
        public bool IsOK { get; set; }
        public T Result { get; set; }
    }
}
