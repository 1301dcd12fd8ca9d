/*
 * Builds the query pairing each non-deleted account device with its video channel IDs.
 */
using System.Linq;
using Panda.Common;

namespace Panda.Monitor.ApplicationCore
{
    public class VideoSql
    {
        /// <summary>
        /// 查询所有设备类型的关联视频设备
        /// </summary>
        /// <returns></returns>
        public static string Get_VideoList(string accountTable)
        {
            // The left join keeps devices without video rows, because ISNULL turns the missing
            // deleted flag into 0, so they come back with a null channel. DISTINCT removes
            // repeated code, name and channel rows.
            return $@"select distinct a.编码 as Code,ISNULL(a.设备简称,a.设备名称) as Name, b.通道ID as ChannelID from {accountTable} a 
                              left join 配置_视频信息表 b on a.编码=b.设备编码
                              where { SqlFunctionHelper.ISNULL("a.是否删除","0")} =0 and {SqlFunctionHelper.ISNULL("b.是否删除", "0")} =0";
        }
    }
}
