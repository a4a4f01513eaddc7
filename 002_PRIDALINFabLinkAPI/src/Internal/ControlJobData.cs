using PRIDALIN.FabLink.API.GEM300.JobManagement;
using System.Collections.Generic;

namespace PRIDALIN.FabLink.API.Internal
{
    /// <summary>
    /// FabLink의 실제 데이터가 들어있는 곳입니다.
    /// </summary>
    public class ControlJobData
    {
        /// <summary>
        /// GEM300 표준에 의한 컨트롤 잡의 상태 집합
        /// </summary>
        public ControlJobState State { get; set; }

        /// <summary>
        /// 컨트롤 잡의 자동 시작 여부
        /// </summary>
        public bool AutoStart { get; set; }

        /// <summary>
        /// 자식 프로세스 잡들의 처리 순서 옵션
        /// </summary>
        public ProcessJobOrder Order { get; set; }

        /// <summary>
        /// 컨트롤 잡에 속하는 캐리어들의 리스트
        /// </summary>
        public List<string> Carriers { get; set; } = new List<string>();

        /// <summary>
        /// 컨트롤 잡에 속하는 자식 프로세스 잡들의 리스트
        /// </summary>
        public List<ProcessJobInControlJob> ProcessJobs { get; set; } = new List<ProcessJobInControlJob>();

        /// <summary>
        /// 캐리어별 자재 출력 정보의 리스트
        /// </summary>
        public List<OutByCarrier> MaterialOutByCarrier { get; set; } = new List<OutByCarrier>();

        /// <summary>
        /// 컨트롤 잡 내부의 자식 프로세스 잡들이 시작할 때 사용할 Control Rule의 정의
        /// </summary>
        public class ProcessJobInControlJob
        {
            /// <summary>
            /// 실제 프로세스 잡의 존재 이름
            /// </summary>
            public string ProcessJobIdentifier { get; set; } = string.Empty;

            /// <summary>
            /// 컨트롤 잡이 프로세스 잡에게 전달해 주는 ControlRule의 정보
            /// </summary>
            public SerializableDictionary<string, object> ControlRules { get; set; } = new SerializableDictionary<string, object>();

            /// <summary>
            /// 컨트롤 잡이 프로세스 잡을 시작할 때, RecipeBodyForPV를 사용해서 시작해야 한다면, 전달할 by-value parameters
            /// </summary>
            public SerializableDictionary<uint, object> OutputRules { get; set; } = new SerializableDictionary<uint, object>();
        }

        /// <summary>
        /// 캐리어별 자재의 출발지와 목적지 매핑
        /// </summary>
        public class OutByCarrier
        {
            /// <summary>
            /// 출발지 매핑
            /// </summary>
            public SerializableDictionary<string, List<string>> SourceMap { get; set; } = new SerializableDictionary<string, List<string>>();

            /// <summary>
            /// 목적지 매핑
            /// </summary>
            public SerializableDictionary<string, List<string>> DestinationMap { get; set; } = new SerializableDictionary<string, List<string>>();
        }
    }
}
