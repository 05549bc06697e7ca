using System.Collections.Generic;
using SkiaSharp;

namespace PdfEditor.AI
{
    /// <summary>
    /// 텍스트 블록 + 위치 정보를 포함하는 OCR 결과
    /// </summary>
    public class PaddleOcrResult
    {
        /// <summary>전체 인식 텍스트</summary>
        public string FullText { get; set; } = "";

        /// <summary>텍스트 블록별 정보 (위치 포함)</summary>
        public List<PaddleOcrTextBlock> TextBlocks { get; set; } = new();

        /// <summary>이미지 너비 (픽셀)</summary>
        public int ImageWidth { get; set; }

        /// <summary>이미지 높이 (픽셀)</summary>
        public int ImageHeight { get; set; }
    }

    /// <summary>
    /// 개별 텍스트 블록 (인식된 텍스트 + 바운딩 박스)
    /// </summary>
    public class PaddleOcrTextBlock
    {
        /// <summary>인식된 텍스트 라인</summary>
        public string Text { get; set; } = "";

        /// <summary>신뢰도 (0~1)</summary>
        public float Confidence { get; set; }

        // ── 픽셀 좌표 (이미지 크기 기준) ──
        public System.Drawing.Rectangle BoundingBox { get; set; }

        // ── 정규화 좌표 ──
        public double Nx { get; set; }      // 정규화 좌측
        /// <summary>
        /// Ny, Nw and Nh are plain doubles with nothing tying them to BoundingBox here, so whoever
        /// fills a block must keep the pixel and normalized forms in step.
        /// </summary>
        public double Ny { get; set; }      // 정규화 하단
        public double Nw { get; set; }      // 정규화 너비
        public double Nh { get; set; }      // 정규화 높이
    }
}
