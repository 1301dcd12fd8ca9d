namespace Panda.ConfCenter
{
    /// <summary>
    /// 数据库类型. The code spells SQL Server four ways; all four are one member value.
    /// Read is not a database kind: it asks IDapperService for the read connection.
    /// </summary>
    public enum DBType
    {
        SqlServer = 0,
        SQLServer = SqlServer,
        SqlSever = SqlServer,
        MsSql = SqlServer,
        MySql = 1,
        Dm = 2,
        Read = 3
    }
}
