/*
 * Sets the shared logger's application identity, writes the start banner to the console and log
 * file, then shows each level's console colour.
 */
namespace SysLog {
    public class Test {
        public void TestFunc() {
            SysLog inst = SysLog.Instance;
            inst.InitSysLog("SharpX", "V0.1.0-Beta Build 20180906", "ZalnoRel (Shanghai) Co., Ltd.", 
                "Copyright 2018-2018 ZalnoRel All Rights Reserved.");
            inst.ShowStartInfo();

            inst.TestColorInfo();
        }
    }
}
