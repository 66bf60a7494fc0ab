/*
 * Reply shapes for the 1101, 10000 and 10001 calls. DtoResult_1101 and DtoResult_1101_SiChuan hold
 * the same three members: baseinfo plus two lists. The 10000 reply keeps only baseinfo, and the
 * 10001 reply nests a msg_code and msg_info pair under returninfo.
 */
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    public class DtoResult_1101
    {
        public baseinfo baseinfo { get; set; }
        public List<idetinfo> idetinfo { get; set; }
        public List<insuinfo> insuinfo { get; set; }
    }

    public class DtoResult_10000
    {
        public baseinfo baseinfo { get; set; }
    }

    public class DtoResult_10001
    {
        public DtoOutput_10001 returninfo { get; set; }
    }

    public class DtoOutput_10001
    {
        public string msg_code { get; set; }
        public string msg_info { get; set; }
    }

    public class DtoResult_1101_SiChuan
    {
        public baseinfo baseinfo { get; set; }
        public List<idetinfo> idetinfo { get; set; }
        public List<insuinfo> insuinfo { get; set; }
    }
}
