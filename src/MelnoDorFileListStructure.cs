using System;
using System.IO;
using System.Runtime.InteropServices;

namespace MelnoDor
{
    /// <summary>
    /// Pack = 1 removes all padding, so every field sits right after the previous one; the field
    /// order and marshalled sizes here must match the native layout exactly, or every later field
    /// is read from the wrong offset.
    /// </summary>
    [ StructLayout( LayoutKind.Sequential, Pack = 1 )]
    public struct PDOWNCONTEXT 
    {
	    /// <summary>
	    ///다운로드 버튼 누른 순으로의 인덱스
	    /// </summary>
        [MarshalAs( UnmanagedType.U4 )]
        public int nindex;
	
	    /// <summary>
	    ///0 => 정지
        ///1 => 주문접수, 다운로드대기
        ///2 => 다운로드중
        ///3 => 다운로드에러
        ///4 => 배포중지와 중지상태
        ///5 => 배포ERROR
        ///6 => 다운로드완료
        ///7 => 원본검색중 
        ///8 => 파일 열기 실패
        ///가리는 작업시 사용함 9 => 다운로드중 - > 10단위로
        ///9 => 배포전 정지
        ///30 => 다운로드대기중리로드
	    /// </summary>
        [MarshalAs( UnmanagedType.U4 )]
        public int nDownState;

        // 다운로드 정보 다운.. 보드.. 에디터pc.. 앱? 
        // 0: 다운로드-보드 1: 다운로더-일반DB 2: 에디터 저장소 다운로드(env/file) 3: 에디터 저장소 unit별 다운로드 5: 일반 보드 6: app

        [MarshalAs( UnmanagedType.U4 )]
        public int nFileType;

        [MarshalAs( UnmanagedType.U4 )]
        public int nDownMode;

        /// <summary>
        /// The U8 fields are 8 bytes each and the U4 fields 4 bytes each; because Pack = 1, 8-byte
        /// values may sit at unaligned offsets.
        /// </summary>
        [MarshalAs( UnmanagedType.U8 )]
        public UInt64 nFileNo;

        [MarshalAs( UnmanagedType.U4 )]
        public UInt32 nBillNo;

        [MarshalAs( UnmanagedType.U8 )]
        public UInt64 nBoardIndex;

        [MarshalAs( UnmanagedType.U8 )]
        public UInt64 nPurchaseIndex;

        [MarshalAs( UnmanagedType.U8 )]
        public UInt64 nBoardFileIndex;

        [MarshalAs( UnmanagedType.U8 )]
        public UInt64 nFileSizeReal;

        [MarshalAs( UnmanagedType.U8 )]
        public UInt64 nFileSizeStart;

        [MarshalAs( UnmanagedType.U8 )]
        public UInt64 nFileSizeEnd;

        [MarshalAs( UnmanagedType.U8 )]
        public UInt64 nFTPSizeEnd;

        [MarshalAs( UnmanagedType.U8 )]
        public UInt64 nMemberSizeEnd;

        [MarshalAs (UnmanagedType.U8)]
        public UInt64 nFileStartPoint;
        [MarshalAs(UnmanagedType.U8)]
		public UInt64 nDownCurrentSpeed;

		/// <summary>
		/// With no MarshalAs, this string takes the platform's default string marshalling, which
		/// here is a pointer, not inline characters, so its size in the layout is pointer-sized.
		/// </summary>
		public string nDownSpeedInfo;

        /// <summary>
        /// nint is pointer-sized, so this field is 4 or 8 bytes depending on the process, and the
        /// offsets of everything after it shift with it.
        /// </summary>
        public nint hFile;

        /// <summary>
        /// UnmanagedType.Bool marshals as a 4-byte integer, not 1 byte, so each such flag takes 4
        /// bytes in the layout.
        /// </summary>
        [MarshalAs(UnmanagedType.Bool)]
        public bool bIsMovie;

        /// <summary>
        /// ByValArray fields are stored inline at exactly SizeConst bytes; before marshalling out,
        /// the array must be non-null and hold at least that many bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
        public byte[] pFileName;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4096)]
        public byte[] pFolderName;

        [MarshalAs( UnmanagedType.ByValArray, SizeConst = 4096 )]
        public byte[] pSavePath;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4096)]
        public byte[] pFullPath;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4096)]
        public byte[] pIncompleteFullPath;

        /// <summary>
        /// These fields are signed in C# but marshalled as U8, so a negative value and a value
        /// above Int64.MaxValue share the same bit pattern across the boundary.
        /// </summary>
        [MarshalAs( UnmanagedType.U8 )]
        public Int64 nCSSize;

        [MarshalAs( UnmanagedType.U8 )]
        public Int64 nCSMemberSize;

        [MarshalAs( UnmanagedType.U8 )]
        public Int64 nCSHSSize;


        //다운로드후 완료 또는 중지상태가 아니면 2로 함... => 서버다운로드 접속 에러
        [MarshalAs(UnmanagedType.U4)]
        public int nConnRetries;    
        [MarshalAs(UnmanagedType.U4)]
        public int nFree;
      
        [MarshalAs(UnmanagedType.U4)]
        public int nCooperate;	    // 0:일반 / 1:다운협력 / 2:벤더프로, 3:Vol1_128_AAC, 4:Vol2_128_AAC, 5:Vol1_ALAC, 6:Vol2_ALAC

	
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)] 
        public byte[] pDownType;

        [MarshalAs(UnmanagedType.U4)]
        public int nStart_t;
        [MarshalAs(UnmanagedType.U4)]
        public int nEnd_t;

        /// <summary>
        /// The nested struct is embedded inline, so its own layout and size become part of this
        /// struct's offsets.
        /// </summary>
        [MarshalAs( UnmanagedType.Struct )]
        public FILE_SERVER_INFO FileServerInfo;

        [MarshalAs(UnmanagedType.U4)]
        public int nListIdx;        // 다운로드 정보 조회후 목록에 있는 항목의 번호 (0 베이스)
        [MarshalAs(UnmanagedType.U4)]
        public int nRemainTime;     // 남은 시간

        [MarshalAs(UnmanagedType.Bool)]
        public bool bCopyRightChecked;  // 저작권 위반 처리 되었는지 여부

        [MarshalAs(UnmanagedType.Bool)]
        public bool bConKeeperUsed;     // 콘텐츠킵퍼 사용 여부
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public byte[] szSellerId;       // 판매자 ID (이 ID로 Directory 설정됨)
        /// <summary>
        /// This is 65 bytes, likely room for a 64-character hex hash plus a terminating zero; the
        /// text must fit, or it is cut off at the fixed size.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 65)]
        public byte[] szConKeeperHash;  // 콘텐츠킵퍼를 통해서 받아온 파일의 해쉬값 <- 이걸 로그 DB에 보내서 처리
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] szCategory;       // 카테고리명. KSP 정보
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
        public byte[] szTitle;          // 타이틀명 멀티바이트 형식
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public byte[] szContents_id;    // 콘텐츠_id

        [MarshalAs( UnmanagedType.U4 )]
        public int nBackDownState;                   // 에러 발생시 다운로드 상태 백업

        [MarshalAs( UnmanagedType.U8 )]
        public UInt64 nBakFileSizeEnd;	                // 에러 발생시 다운로드 근원 파일 크기 백업
        [MarshalAs(UnmanagedType.U4)]
        public int nErrorCount;			                // 발생한 에러 카운트

        [MarshalAs( UnmanagedType.U8 )]
        public Int64 nStartTime;			                // 다운로드 시작 시간 (속도 계산용)

        [MarshalAs(UnmanagedType.Bool)]
        public bool bFilteringIndentification;		    // 저작권 점검 항목에 걸렸는지 판단 true면 저작권 클린 파일
        [MarshalAs(UnmanagedType.Bool)]
        public bool bStopFlag;						    // 정지문 플래그

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public byte[] pFilterCheck;				        // 저작권 필터 결과

        [MarshalAs(UnmanagedType.U4)]
        public int bDownErrorCount;	                    // 다운로드 에러 체크 : 0 => 정상 다운로드 , 1 => 193 에러

        [MarshalAs(UnmanagedType.Bool)]
        public bool bGridCheck;					        // 그리드에서 체크버튼 클릭 여부 check -> true , no check -> false

        [MarshalAs(UnmanagedType.U4)]
        public int bStopStatusCheck;				    // 001 다운로드 에러 상태 체크 1은 에러... 다운로드 제거..
        [MarshalAs(UnmanagedType.U4)]
        public int getSaveFreeData;				        // 무료개 구매 0 정상 1 서버에러(완료임시파일 )  2 == 신규 무료개 구매시 처리.

        [MarshalAs(UnmanagedType.U4)]
        public int errorRedownCheck;				    // 파일사이즈 에러 검사 또는 다운로드 실패후 재다운로드

        [MarshalAs(UnmanagedType.U8)]
        public Int64 reDownLoadCnt;				        // 1회 파일사이즈 다운로드 에러후 재다운로드 체크 현재 교정인지 확인하여 파일사이즈 보정
	
        [MarshalAs (UnmanagedType.U4 )]
        public int nMurekaSearchValue;			        // 무료 저작권 필터 체크값 0=>정상 , 1=>에러
        [MarshalAs(UnmanagedType.U4)]
        public int nMurekaPaidValue;				    // 유료 저작권 필터 결과 0=>정상 , 1=>에러
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 70)]
        public byte[] mureka_md5hash;		    // 무료 저작권 필터 md5
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 70)]
        public byte[] mureka_1MB5hash;		    // 유료 저작권 필터 md5 1MB 해쉬키
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public byte[] szFileName;				        // 무료개 파일명 콘텐츠키퍼 신규 로그송신용
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public byte[] mureka_tt_hash;	        // 유료 저작권 필터 md5 tt해쉬키
        [MarshalAs(UnmanagedType.Bool)]
        public bool bMurekaCheckStatus;			    // mureka 사용여부
        [MarshalAs( UnmanagedType.Bool )]
        public bool bReDownCheck;				        // 다운로드후 파일검증 실패에 따른 머릅사 재다운로드
        [MarshalAs(UnmanagedType.U4)]
        public int nblockCheckStatus;				    // 저작권 차단 파일 결과값 초기값 0 성공 1 또는 2 실패
        [MarshalAs(UnmanagedType.U4)]
        public int nMurekaCheck;				        // 403에러 처리후 머릅사 컨트컬 체크 0정상 1 머릅사 에러
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
        public byte[] murekaBlockLog;			// 차단된 파일목록 및 차단된 사유 log
	
	    /// <summary>
	    /// This field is a managed object reference with no MarshalAs, so it cannot be laid out as
	    /// native data; marshalling the whole struct depends on how the runtime handles it.
	    /// </summary>
	    public CProgressBar cProgressBar;				// 프로그레스바 클래스

    }

  /// <summary>
  /// With Pack = 1 and a single 4-byte inline array, the native size of this struct is exactly 4
  /// bytes.
  /// </summary>
  [ StructLayout( LayoutKind.Sequential, Pack = 1 ) ]
  public struct TAIL
  {
    [MarshalAs( UnmanagedType.ByValArray, SizeConst = 4 )]
    public byte[] key;
  }
}
