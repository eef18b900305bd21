using System.Collections.Generic;

namespace LauncherBase
{
    public enum _RUN
    {
        ready,
        running
    }

    /// <summary>
    /// 게임 설치 및 실행 정보
    /// </summary>
    public struct GameData
    {
        /// <summary>
        /// The state of each client slot, by client index.
        /// </summary>
        public Dictionary<int, _RUN> run;
        public bool dx11;
        public string path;
        public string file;
        public string curVersion;
        public string lastVersion;
    }
}
