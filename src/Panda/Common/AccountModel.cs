namespace Panda.Common
{
    /// <summary>
    /// 运维字典 entry: a child node's name and value.
    /// </summary>
    public class AccountModel
    {
        public string FieldName { get; set; }

        public string FieldValue { get; set; }
    }
}
