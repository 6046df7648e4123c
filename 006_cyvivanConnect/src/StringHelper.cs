using Markdig;
using ServiceStack;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml.Serialization;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect
{
    public static class StringHelper
    {

        private const string Key = "KEY_PLACEHOLDER";
        private const int MaxRecursion = 10;
        private static readonly byte[] RVF_DEFAULT_HEX_PRE = {
            0x2d, 0x38, 0x20, 0x31, 0x20, 0x33, 0x20, 0x31, 0xd, 0xa, 0x2d, 0x39, 0x20, 0x32, 0x20, 0x30, 0x20, 0x30, 0x20, 0x32, 0x20, 0x30, 0x20, 0x31, 0xd, 0xa, 0xd, 0xa, 0xba,
            0x2, 0x0, 0x0, 0xe, 0x1, 0x9, 0x53, 0x74, 0x79, 0x6c, 0x65, 0x4e, 0x61, 0x6d, 0x65, 0x6, 0xb, 0x4e, 0x6f, 0x72, 0x6d, 0x61, 0x6c, 0x20, 0x74, 0x65, 0x78, 0x74, 0x8, 0x46,
            0x6f, 0x6e, 0x74, 0x4e, 0x61, 0x6d, 0x65, 0x6, 0x14, 0x4d, 0x69, 0x63, 0x72, 0x6f, 0x73, 0x6f, 0x66, 0x74, 0x20, 0x53, 0x61, 0x6e, 0x73, 0x20, 0x53, 0x65, 0x72, 0x69, 0x66,
            0x5, 0x43, 0x6f, 0x6c, 0x6f, 0x72, 0x7, 0x7, 0x63, 0x6c, 0x42, 0x6c, 0x61, 0x63, 0x6b, 0x7, 0x55, 0x6e, 0x69, 0x63, 0x6f, 0x64, 0x65, 0x9, 0x4, 0x53, 0x69, 0x7a, 0x65, 0x2,
            0xa, 0x0, 0x1, 0x9, 0x53, 0x74, 0x79, 0x6c, 0x65, 0x4e, 0x61, 0x6d, 0x65, 0x6, 0x7, 0x48, 0x65, 0x61, 0x64, 0x69, 0x6e, 0x67, 0x8, 0x46, 0x6f, 0x6e, 0x74, 0x4e, 0x61, 0x6d,
            0x65, 0x6, 0x14, 0x4d, 0x69, 0x63, 0x72, 0x6f, 0x73, 0x6f, 0x66, 0x74, 0x20, 0x53, 0x61, 0x6e, 0x73, 0x20, 0x53, 0x65, 0x72, 0x69, 0x66, 0x5, 0x53, 0x74, 0x79, 0x6c, 0x65,
            0xb, 0x6, 0x66, 0x73, 0x42, 0x6f, 0x6c, 0x64, 0x0, 0x5, 0x43, 0x6f, 0x6c, 0x6f, 0x72, 0x7, 0x7, 0x63, 0x6c, 0x42, 0x6c, 0x61, 0x63, 0x6b, 0x7, 0x55, 0x6e, 0x69, 0x63, 0x6f,
            0x64, 0x65, 0x9, 0x4, 0x53, 0x69, 0x7a, 0x65, 0x2, 0xa, 0x0, 0x1, 0x9, 0x53, 0x74, 0x79, 0x6c, 0x65, 0x4e, 0x61, 0x6d, 0x65, 0x6, 0xa, 0x53, 0x75, 0x62, 0x68, 0x65, 0x61,
            0x64, 0x69, 0x6e, 0x67, 0x8, 0x46, 0x6f, 0x6e, 0x74, 0x4e, 0x61, 0x6d, 0x65, 0x6, 0x14, 0x4d, 0x69, 0x63, 0x72, 0x6f, 0x73, 0x6f, 0x66, 0x74, 0x20, 0x53, 0x61, 0x6e, 0x73,
            0x20, 0x53, 0x65, 0x72, 0x69, 0x66, 0x5, 0x53, 0x74, 0x79, 0x6c, 0x65, 0xb, 0x6, 0x66, 0x73, 0x42, 0x6f, 0x6c, 0x64, 0x0, 0x5, 0x43, 0x6f, 0x6c, 0x6f, 0x72, 0x7, 0x7, 0x63,
            0x6c, 0x42, 0x6c, 0x61, 0x63, 0x6b, 0x7, 0x55, 0x6e, 0x69, 0x63, 0x6f, 0x64, 0x65, 0x9, 0x4, 0x53, 0x69, 0x7a, 0x65, 0x2, 0xa, 0x0, 0x1, 0x9, 0x53, 0x74, 0x79, 0x6c, 0x65,
            0x4e, 0x61, 0x6d, 0x65, 0x6, 0x8, 0x4b, 0x65, 0x79, 0x77, 0x6f, 0x72, 0x64, 0x73, 0x8, 0x46, 0x6f, 0x6e, 0x74, 0x4e, 0x61, 0x6d, 0x65, 0x6, 0x14, 0x4d, 0x69, 0x63, 0x72, 0x6f,
            0x73, 0x6f, 0x66, 0x74, 0x20, 0x53, 0x61, 0x6e, 0x73, 0x20, 0x53, 0x65, 0x72, 0x69, 0x66, 0x5, 0x53, 0x74, 0x79, 0x6c, 0x65, 0xb, 0x8, 0x66, 0x73, 0x49, 0x74, 0x61, 0x6c,
            0x69, 0x63, 0x0, 0x5, 0x43, 0x6f, 0x6c, 0x6f, 0x72, 0x7, 0x7, 0x63, 0x6c, 0x42, 0x6c, 0x61, 0x63, 0x6b, 0x7, 0x55, 0x6e, 0x69, 0x63, 0x6f, 0x64, 0x65, 0x9, 0x4, 0x53, 0x69,
            0x7a, 0x65, 0x2, 0xa, 0x0, 0x1, 0x9, 0x53, 0x74, 0x79, 0x6c, 0x65, 0x4e, 0x61, 0x6d, 0x65, 0x6, 0x6, 0x4a, 0x75, 0x6d, 0x70, 0x20, 0x31, 0x8, 0x46, 0x6f, 0x6e, 0x74, 0x4e,
            0x61, 0x6d, 0x65, 0x6, 0x14, 0x4d, 0x69, 0x63, 0x72, 0x6f, 0x73, 0x6f, 0x66, 0x74, 0x20, 0x53, 0x61, 0x6e, 0x73, 0x20, 0x53, 0x65, 0x72, 0x69, 0x66, 0x5, 0x53, 0x74, 0x79,
            0x6c, 0x65, 0xb, 0xb, 0x66, 0x73, 0x55, 0x6e, 0x64, 0x65, 0x72, 0x6c, 0x69, 0x6e, 0x65, 0x0, 0x5, 0x43, 0x6f, 0x6c, 0x6f, 0x72, 0x7, 0x7, 0x63, 0x6c, 0x42, 0x6c, 0x61, 0x63,
            0x6b, 0x7, 0x55, 0x6e, 0x69, 0x63, 0x6f, 0x64, 0x65, 0x9, 0x4, 0x4a, 0x75, 0x6d, 0x70, 0x9, 0x4, 0x53, 0x69, 0x7a, 0x65, 0x2, 0xa, 0x0, 0x1, 0x9, 0x53, 0x74, 0x79, 0x6c,
            0x65, 0x4e, 0x61, 0x6d, 0x65, 0x6, 0x6, 0x4a, 0x75, 0x6d, 0x70, 0x20, 0x32, 0x8, 0x46, 0x6f, 0x6e, 0x74, 0x4e, 0x61, 0x6d, 0x65, 0x6, 0x14, 0x4d, 0x69, 0x63, 0x72, 0x6f,
            0x73, 0x6f, 0x66, 0x74, 0x20, 0x53, 0x61, 0x6e, 0x73, 0x20, 0x53, 0x65, 0x72, 0x69, 0x66, 0x5, 0x53, 0x74, 0x79, 0x6c, 0x65, 0xb, 0xb, 0x66, 0x73, 0x55, 0x6e, 0x64, 0x65,
            0x72, 0x6c, 0x69, 0x6e, 0x65, 0x0, 0x5, 0x43, 0x6f, 0x6c, 0x6f, 0x72, 0x7, 0x7, 0x63, 0x6c, 0x42, 0x6c, 0x61, 0x63, 0x6b, 0x7, 0x55, 0x6e, 0x69, 0x63, 0x6f, 0x64, 0x65, 0x9,
            0x4, 0x4a, 0x75, 0x6d, 0x70, 0x9, 0x4, 0x53, 0x69, 0x7a, 0x65, 0x2, 0xa, 0x0, 0x1, 0x9, 0x53, 0x74, 0x79, 0x6c, 0x65, 0x4e, 0x61, 0x6d, 0x65, 0x6, 0xb, 0x4e, 0x6f, 0x72,
            0x6d, 0x61, 0x6c, 0x20, 0x74, 0x65, 0x78, 0x74, 0x8, 0x53, 0x74, 0x61, 0x6e, 0x64, 0x61, 0x72, 0x64, 0x8, 0x8, 0x46, 0x6f, 0x6e, 0x74, 0x4e, 0x61, 0x6d, 0x65, 0x6, 0x14,
            0x4d, 0x69, 0x63, 0x72, 0x6f, 0x73, 0x6f, 0x66, 0x74, 0x20, 0x53, 0x61, 0x6e, 0x73, 0x20, 0x53, 0x65, 0x72, 0x69, 0x66, 0x5, 0x43, 0x6f, 0x6c, 0x6f, 0x72, 0x4, 0x33, 0x66,
            0xff, 0x0, 0x7, 0x55, 0x6e, 0x69, 0x63, 0x6f, 0x64, 0x65, 0x9, 0x4, 0x53, 0x69, 0x7a, 0x65, 0x2, 0xa, 0x0, 0x0, 0x2d, 0x39, 0x20, 0x32, 0x20, 0x30, 0x20, 0x30, 0x20, 0x32, 0x20,
            0x30, 0x20, 0x32, 0xd, 0xa, 0xd, 0xa, 0x58, 0x0, 0x0, 0x0, 0xe, 0x1, 0x9, 0x53, 0x74, 0x79, 0x6c, 0x65, 0x4e, 0x61, 0x6d, 0x65, 0x6, 0xf, 0x50, 0x61, 0x72, 0x61, 0x67, 0x72,
            0x61, 0x70, 0x68, 0x20, 0x53, 0x74, 0x79, 0x6c, 0x65, 0x4, 0x54, 0x61, 0x62, 0x73, 0xe, 0x0, 0x0, 0x1, 0x9, 0x53, 0x74, 0x79, 0x6c, 0x65, 0x4e, 0x61, 0x6d, 0x65, 0x6, 0x8, 0x43,
            0x65, 0x6e, 0x74, 0x65, 0x72, 0x65, 0x64, 0x9, 0x41, 0x6c, 0x69, 0x67, 0x6e, 0x6d, 0x65, 0x6e, 0x74, 0x7, 0x9, 0x72, 0x76, 0x61, 0x43, 0x65, 0x6e, 0x74, 0x65, 0x72, 0x4, 0x54,
            0x61, 0x62, 0x73, 0xe, 0x0, 0x0, 0x0, 0x2d, 0x39, 0x20, 0x32, 0x20, 0x30, 0x20, 0x30, 0x20, 0x32, 0x20, 0x30, 0x20, 0x34, 0xd, 0xa, 0xd, 0xa, 0x6b, 0xa, 0x0, 0x0, 0xe, 0x1,
            0x9, 0x53, 0x74, 0x79, 0x6c, 0x65, 0x4e, 0x61, 0x6d, 0x65, 0x6, 0x1, 0x32, 0x8, 0x53, 0x74, 0x61, 0x6e, 0x64, 0x61, 0x72, 0x64, 0x8, 0x6, 0x4c, 0x65, 0x76, 0x65, 0x6c, 0x73,
            0xe, 0x1, 0xa, 0x4c, 0x65, 0x66, 0x74, 0x49, 0x6e, 0x64, 0x65, 0x6e, 0x74, 0x2, 0x18, 0xb, 0x46, 0x69, 0x72, 0x73, 0x74, 0x49, 0x6e, 0x64, 0x65, 0x6e, 0x74, 0x2, 0x0, 0xc,
            0x46, 0x6f, 0x6e, 0x74, 0x2e, 0x43, 0x68, 0x61, 0x72, 0x73, 0x65, 0x74, 0x7, 0xe, 0x53, 0x59, 0x4d, 0x42, 0x4f, 0x4c, 0x5f, 0x43, 0x48, 0x41, 0x52, 0x53, 0x45, 0x54, 0x9,
            0x46, 0x6f, 0x6e, 0x74, 0x2e, 0x4e, 0x61, 0x6d, 0x65, 0x6, 0x6, 0x53, 0x79, 0x6d, 0x62, 0x6f, 0x6c, 0x9, 0x46, 0x6f, 0x6e, 0x74, 0x2e, 0x53, 0x69, 0x7a, 0x65, 0x2, 0xc, 0x0,
            0x1, 0xa, 0x4c, 0x65, 0x66, 0x74, 0x49, 0x6e, 0x64, 0x65, 0x6e, 0x74, 0x2, 0x48, 0xb, 0x46, 0x69, 0x72, 0x73, 0x74, 0x49, 0x6e, 0x64, 0x65, 0x6e, 0x74, 0x2, 0x0, 0xc, 0x4d,
            0x61, 0x72, 0x6b, 0x65, 0x72, 0x49, 0x6e, 0x64, 0x65, 0x6e, 0x74, 0x2, 0x30, 0xc, 0x46, 0x6f, 0x6e, 0x74, 0x2e, 0x43, 0x68, 0x61, 0x72, 0x73, 0x65, 0x74, 0x7, 0xc, 0x41, 0x4e,
            0x53, 0x49, 0x5f, 0x43, 0x48, 0x41, 0x52, 0x53, 0x45, 0x54, 0x9, 0x46, 0x6f, 0x6e, 0x74, 0x2e, 0x4e, 0x61, 0x6d, 0x65, 0x6, 0xb, 0x43, 0x6f, 0x75, 0x72, 0x69, 0x65, 0x72, 0x20,
            0x4e, 0x65, 0x77, 0x9, 0x46, 0x6f, 0x6e, 0x74, 0x2e, 0x53, 0x69, 0x7a, 0x65, 0x2, 0xc, 0x10, 0x46, 0x6f, 0x72, 0x6d, 0x61, 0x74, 0x53, 0x74, 0x72, 0x69, 0x6e, 0x67, 0x43, 0x6f,
            0x64, 0x65, 0x6, 0x2, 0x36, 0x46, 0x11, 0x46, 0x6f, 0x72, 0x6d, 0x61, 0x74, 0x53, 0x74, 0x72, 0x69, 0x6e, 0x67, 0x43, 0x6f, 0x64, 0x65, 0x57, 0x6, 0x4, 0x30, 0x30, 0x36, 0x46,
            0x0, 0x1, 0xa, 0x4c, 0x65, 0x66, 0x74, 0x49, 0x6e, 0x64, 0x65, 0x6e, 0x74, 0x2, 0x78, 0xb, 0x46, 0x69, 0x72, 0x73, 0x74, 0x49, 0x6e, 0x64, 0x65, 0x6e, 0x74, 0x2, 0x0, 0xc, 0x4d,
            0x61, 0x72, 0x6b, 0x65, 0x72, 0x49, 0x6e, 0x64, 0x65, 0x6e, 0x74, 0x2, 0x60, 0xc, 0x46, 0x6f, 0x6e, 0x74, 0x2e, 0x43, 0x68, 0x61, 0x72, 0x73, 0x65, 0x74, 0x7, 0xe, 0x53, 0x59,
            0x4d, 0x42, 0x4f, 0x4c, 0x5f, 0x43, 0x48, 0x41, 0x52, 0x53, 0x45, 0x54, 0x9, 0x46, 0x6f, 0x6e, 0x74, 0x2e, 0x4e, 0x61, 0x6d, 0x65, 0x6, 0x9, 0x57, 0x69, 0x6e, 0x67, 0x64, 0x69,
            0x6e, 0x67, 0x73, 0x9, 0x46, 0x6f, 0x6e, 0x74, 0x2e, 0x53, 0x69, 0x7a, 0x65, 0x2, 0xc, 0x10, 0x46, 0x6f, 0x72, 0x6d, 0x61, 0x74, 0x53, 0x74, 0x72, 0x69, 0x6e, 0x67, 0x43, 0x6f,
            0x64, 0x65, 0x6, 0x2, 0x41, 0x37, 0x11, 0x46, 0x6f, 0x72, 0x6d, 0x61, 0x74, 0x53, 0x74, 0x72, 0x69, 0x6e, 0x67, 0x43, 0x6f, 0x64, 0x65, 0x57, 0x6, 0x4, 0x30, 0x30, 0x41, 0x37,
            0x0, 0x1, 0xa, 0x4c, 0x65, 0x66, 0x74, 0x49, 0x6e, 0x64, 0x65, 0x6e, 0x74, 0x3, 0xa8, 0x0, 0xb, 0x46, 0x69, 0x72, 0x73, 0x74, 0x49, 0x6e, 0x64, 0x65, 0x6e, 0x74, 0x2, 0x0, 0xc,
            0x4d, 0x61, 0x72, 0x6b, 0x65, 0x72, 0x49, 0x6e, 0x64, 0x65, 0x6e, 0x74, 0x3, 0x90, 0x0, 0xc, 0x46, 0x6f, 0x6e, 0x74, 0x2e, 0x43, 0x68, 0x61, 0x72, 0x73, 0x65, 0x74, 0x7, 0xe,
            0x53, 0x59, 0x4d, 0x42, 0x4f, 0x4c, 0x5f, 0x43, 0x48, 0x41, 0x52, 0x53, 0x45, 0x54, 0x9, 0x46, 0x6f, 0x6e, 0x74, 0x2e, 0x4e, 0x61, 0x6d, 0x65, 0x6, 0x6, 0x53, 0x79, 0x6d,
            0x62, 0x6f, 0x6c, 0x9, 0x46, 0x6f, 0x6e, 0x74, 0x2e, 0x53, 0x69, 0x7a, 0x65, 0x2, 0xc, 0x0, 0x1, 0xa, 0x4c, 0x65, 0x66, 0x74, 0x49, 0x6e, 0x64, 0x65, 0x6e, 0x74, 0x3, 0xd8,
            0x0, 0xb, 0x46, 0x69, 0x72, 0x73, 0x74, 0x49, 0x6e, 0x64, 0x65, 0x6e, 0x74, 0x2, 0x0, 0xc, 0x4d, 0x61, 0x72, 0x6b, 0x65, 0x72, 0x49, 0x6e, 0x64, 0x65, 0x6e, 0x74, 0x3, 0xc0,
            0x0, 0xc, 0x46, 0x6f, 0x6e, 0x74, 0x2e, 0x43, 0x68, 0x61, 0x72, 0x73, 0x65, 0x74, 0x7, 0xc, 0x41, 0x4e, 0x53, 0x49, 0x5f, 0x43, 0x48, 0x41, 0x52, 0x53, 0x45, 0x54, 0x9, 0x46,
            0x6f, 0x6e, 0x74, 0x2e, 0x4e, 0x61, 0x6d, 0x65, 0x6, 0xb, 0x43, 0x6f, 0x75, 0x72, 0x69, 0x65, 0x72, 0x20, 0x4e, 0x65, 0x77, 0x9, 0x46, 0x6f, 0x6e, 0x74, 0x2e, 0x53, 0x69,
            0x7a, 0x65, 0x2, 0xc, 0x10, 0x46, 0x6f, 0x72, 0x6d, 0x61, 0x74, 0x53, 0x74, 0x72, 0x69, 0x6e, 0x67, 0x43, 0x6f, 0x64, 0x65, 0x6, 0x2, 0x36, 0x46, 0x11, 0x46, 0x6f, 0x72,
            0x6d, 0x61, 0x74, 0x53, 0x74, 0x72, 0x69, 0x6e, 0x67, 0x43, 0x6f, 0x64, 0x65, 0x57, 0x6, 0x4, 0x30, 0x30, 0x36, 0x46, 0x0, 0x1,
            0xa, 0x4c, 0x65, 0x66, 0x74, 0x49, 0x6e, 0x64, 0x65, 0x6e, 0x74, 0x3, 0x8, 0x1, 0xb, 0x46, 0x69, 0x72, 0x73, 0x74, 0x49, 0x6e, 0x64, 0x65, 0x6e, 0x74, 0x2, 0x0,
            0xc, 0x4d, 0x61, 0x72, 0x6b, 0x65, 0x72, 0x49, 0x6e, 0x64, 0x65, 0x6e, 0x74, 0x3, 0xf0, 0x0, 0xc, 0x46, 0x6f, 0x6e, 0x74, 0x2e, 0x43, 0x68, 0x61, 0x72, 0x73, 0x65, 0x74,
            0x7, 0xe, 0x53, 0x59, 0x4d, 0x42, 0x4f, 0x4c, 0x5f, 0x43, 0x48, 0x41, 0x52, 0x53, 0x45, 0x54, 0x9, 0x46, 0x6f, 0x6e, 0x74, 0x2e, 0x4e, 0x61, 0x6d, 0x65, 0x6, 0x9,
            0x57, 0x69, 0x6e, 0x67, 0x64, 0x69, 0x6e, 0x67, 0x73, 0x9, 0x46, 0x6f, 0x6e, 0x74, 0x2e, 0x53, 0x69, 0x7a, 0x65, 0x2, 0xc, 0x10, 0x46, 0x6f, 0x72, 0x6d, 0x61, 0x74,
            0x53, 0x74, 0x72, 0x69, 0x6e, 0x67, 0x43, 0x6f, 0x64, 0x65, 0x6, 0x2, 0x41, 0x37, 0x11, 0x46, 0x6f, 0x72, 0x6d, 0x61, 0x74, 0x53, 0x74, 0x72, 0x69, 0x6e, 0x67, 0x43,
            0x6f, 0x64, 0x65, 0x57, 0x6, 0x4, 0x30, 0x30, 0x41, 0x37, 0x0, 0x1,
            0xa, 0x4c, 0x65, 0x66, 0x74, 0x49, 0x6e, 0x64, 0x65, 0x6e, 0x74, 0x3, 0x38, 0x1, 0xb, 0x46, 0x69, 0x72, 0x73, 0x74, 0x49, 0x6e, 0x64, 0x65, 0x6e, 0x74, 0x2, 0x0,
            0xc, 0x4d, 0x61, 0x72, 0x6b, 0x65, 0x72, 0x49, 0x6e, 0x64, 0x65, 0x6e, 0x74, 0x3, 0x20, 0x1, 0xc, 0x46, 0x6f, 0x6e, 0x74, 0x2e, 0x43, 0x68, 0x61, 0x72, 0x73, 0x65, 0x74,
            0x7, 0xe, 0x53, 0x59, 0x4d, 0x42, 0x4f, 0x4c, 0x5f, 0x43, 0x48, 0x41, 0x52, 0x53, 0x45, 0x54, 0x9, 0x46, 0x6f, 0x6e, 0x74, 0x2e, 0x4e, 0x61, 0x6d, 0x65, 0x6, 0x6,
            0x53, 0x79, 0x6d, 0x62, 0x6f, 0x6c, 0x9, 0x46, 0x6f, 0x6e, 0x74, 0x2e, 0x53, 0x69, 0x7a, 0x65, 0x2, 0xc, 0x0, 0x1,
            0xa, 0x4c, 0x65, 0x66, 0x74, 0x49, 0x6e, 0x64, 0x65, 0x6e, 0x74, 0x3, 0x68, 0x1, 0xb, 0x46, 0x69, 0x72, 0x73, 0x74, 0x49, 0x6e, 0x64, 0x65, 0x6e, 0x74, 0x2, 0x0,
            0xc, 0x4d, 0x61, 0x72, 0x6b, 0x65, 0x72, 0x49, 0x6e, 0x64, 0x65, 0x6e, 0x74, 0x3, 0x50, 0x1, 0xc, 0x46, 0x6f, 0x6e, 0x74, 0x2e, 0x43, 0x68, 0x61, 0x72, 0x73, 0x65, 0x74,
            0x7, 0xc, 0x41, 0x4e, 0x53, 0x49, 0x5f, 0x43, 0x48, 0x41, 0x52, 0x53, 0x45, 0x54, 0x9, 0x46, 0x6f, 0x6e, 0x74, 0x2e, 0x4e, 0x61, 0x6d, 0x65, 0x6, 0xb, 0x43, 0x6f,
            0x75, 0x72, 0x69, 0x65, 0x72, 0x20, 0x4e, 0x65, 0x77, 0x9, 0x46, 0x6f, 0x6e, 0x74, 0x2e, 0x53, 0x69, 0x7a, 0x65, 0x2, 0xc, 0x10, 0x46, 0x6f, 0x72, 0x6d, 0x61, 0x74,
            0x53, 0x74, 0x72, 0x69, 0x6e, 0x67, 0x43, 0x6f, 0x64, 0x65, 0x6, 0x2, 0x36, 0x46, 0x11, 0x46, 0x6f, 0x72, 0x6d, 0x61, 0x74, 0x53, 0x74, 0x72, 0x69, 0x6e, 0x67, 0x43,
            0x6f, 0x64, 0x65, 0x57, 0x6, 0x4, 0x30, 0x30, 0x36, 0x46, 0x0, 0x1,
            0xa, 0x4c, 0x65, 0x66, 0x74, 0x49, 0x6e,
            0x64, 0x65, 0x6e, 0x74, 0x3, 0x98, 0x1, 0xb, 0x46, 0x69, 0x72, 0x73, 0x74, 0x49, 0x6e, 0x64, 0x65, 0x6e, 0x74, 0x2, 0x0, 0xc, 0x4d, 0x61, 0x72, 0x6b, 0x65, 0x72, 0x49, 0x6e,
            0x64, 0x65, 0x6e, 0x74, 0x3, 0x80, 0x1, 0xc, 0x46, 0x6f, 0x6e, 0x74, 0x2e, 0x43, 0x68, 0x61, 0x72, 0x73, 0x65, 0x74, 0x7, 0xe, 0x53, 0x59, 0x4d, 0x42, 0x4f, 0x4c, 0x5f, 0x43,
            0x48, 0x41, 0x52, 0x53, 0x45, 0x54, 0x9, 0x46, 0x6f, 0x6e, 0x74, 0x2e, 0x4e, 0x61, 0x6d, 0x65, 0x6, 0x9, 0x57, 0x69, 0x6e, 0x67, 0x64, 0x69, 0x6e, 0x67, 0x73, 0x9, 0x46,
            0x6f, 0x6e, 0x74, 0x2e, 0x53, 0x69, 0x7a, 0x65, 0x2, 0xc, 0x10, 0x46, 0x6f, 0x72, 0x6d, 0x61, 0x74, 0x53, 0x74, 0x72, 0x69, 0x6e, 0x67, 0x43, 0x6f, 0x64, 0x65, 0x6, 0x2, 0x41,
            0x37, 0x11, 0x46, 0x6f, 0x72, 0x6d, 0x61, 0x74, 0x53, 0x74, 0x72, 0x69, 0x6e, 0x67, 0x43, 0x6f, 0x64, 0x65, 0x57, 0x6, 0x4, 0x30, 0x30, 0x41, 0x37, 0x0, 0x0, 0xf, 0x4f, 0x6e,
            0x65, 0x4c, 0x65, 0x76, 0x65, 0x6c, 0x50, 0x72, 0x65, 0x76, 0x69, 0x65, 0x77, 0x9, 0x5, 0x4c, 0x73, 0x74, 0x49, 0x44, 0x4, 0x2f, 0x87, 0x6c, 0x37, 0x0, 0x1, 0x9, 0x53, 0x74,
            0x79, 0x6c, 0x65, 0x4e, 0x61, 0x6d, 0x65, 0x6, 0x1, 0x32, 0x8, 0x53, 0x74, 0x61, 0x6e, 0x64, 0x61, 0x72, 0x64, 0x8, 0x6, 0x4c, 0x65, 0x76, 0x65, 0x6c, 0x73, 0xe, 0x1, 0x8,
            0x4c, 0x69, 0x73, 0x74, 0x54, 0x79, 0x70, 0x65, 0x7, 0xc, 0x72, 0x76, 0x6c, 0x73, 0x74, 0x44, 0x65, 0x63, 0x69, 0x6d, 0x61, 0x6c, 0xa, 0x4c, 0x65, 0x66, 0x74, 0x49, 0x6e,
            0x64, 0x65, 0x6e, 0x74, 0x2, 0x18, 0xb, 0x46, 0x69, 0x72, 0x73, 0x74, 0x49, 0x6e, 0x64, 0x65, 0x6e, 0x74, 0x2, 0x0, 0x9, 0x46, 0x6f, 0x6e, 0x74, 0x2e, 0x53, 0x69, 0x7a, 0x65,
            0x2, 0xa, 0x10, 0x46, 0x6f, 0x72, 0x6d, 0x61, 0x74, 0x53, 0x74, 0x72, 0x69, 0x6e, 0x67, 0x43, 0x6f, 0x64, 0x65, 0x6, 0xa, 0x32, 0x35, 0x33, 0x30, 0x33, 0x41, 0x37, 0x33, 0x32,
            0x45, 0x11, 0x46, 0x6f, 0x72, 0x6d, 0x61, 0x74, 0x53, 0x74, 0x72, 0x69, 0x6e, 0x67, 0x43, 0x6f, 0x64, 0x65, 0x57, 0x6, 0x14, 0x30, 0x30, 0x32, 0x35, 0x30, 0x30, 0x33, 0x30,
            0x30, 0x30, 0x33, 0x41, 0x30, 0x30, 0x37, 0x33, 0x30, 0x30, 0x32, 0x45, 0x0, 0x1, 0x8, 0x4c, 0x69, 0x73, 0x74, 0x54, 0x79, 0x70, 0x65, 0x7, 0xc, 0x72, 0x76, 0x6c, 0x73, 0x74,
            0x44, 0x65, 0x63, 0x69, 0x6d, 0x61, 0x6c, 0xa, 0x4c, 0x65, 0x66, 0x74, 0x49, 0x6e, 0x64, 0x65, 0x6e, 0x74, 0x2, 0x48, 0xb, 0x46, 0x69, 0x72, 0x73, 0x74, 0x49, 0x6e, 0x64,
            0x65, 0x6e, 0x74, 0x2, 0x0, 0xc, 0x4d, 0x61, 0x72, 0x6b, 0x65, 0x72, 0x49, 0x6e, 0x64, 0x65, 0x6e, 0x74, 0x2, 0x30, 0x9, 0x46, 0x6f, 0x6e, 0x74, 0x2e, 0x53, 0x69, 0x7a, 0x65,
            0x2, 0xa, 0x10, 0x46, 0x6f, 0x72, 0x6d, 0x61, 0x74, 0x53, 0x74, 0x72, 0x69, 0x6e, 0x67, 0x43, 0x6f, 0x64, 0x65, 0x6, 0xa, 0x32, 0x35, 0x33, 0x31, 0x33, 0x41, 0x37, 0x33, 0x32,
            0x45, 0x11, 0x46, 0x6f, 0x72, 0x6d, 0x61, 0x74, 0x53, 0x74, 0x72, 0x69, 0x6e, 0x67, 0x43, 0x6f, 0x64, 0x65, 0x57, 0x6, 0x14, 0x30, 0x30, 0x32, 0x35, 0x30, 0x30, 0x33, 0x31,
            0x30, 0x30, 0x33, 0x41, 0x30, 0x30, 0x37, 0x33, 0x30, 0x30, 0x32, 0x45, 0x0, 0x1, 0x8, 0x4c, 0x69, 0x73, 0x74, 0x54, 0x79, 0x70, 0x65, 0x7, 0xc, 0x72, 0x76, 0x6c, 0x73, 0x74,
            0x44, 0x65, 0x63, 0x69, 0x6d, 0x61, 0x6c, 0xa, 0x4c, 0x65, 0x66, 0x74, 0x49, 0x6e, 0x64, 0x65, 0x6e, 0x74, 0x2, 0x78, 0xb, 0x46, 0x69, 0x72, 0x73, 0x74, 0x49, 0x6e, 0x64,
            0x65, 0x6e, 0x74, 0x2, 0x0, 0xc, 0x4d, 0x61, 0x72, 0x6b, 0x65, 0x72, 0x49, 0x6e, 0x64, 0x65, 0x6e, 0x74, 0x2, 0x60, 0x9, 0x46, 0x6f, 0x6e, 0x74, 0x2e, 0x53, 0x69, 0x7a, 0x65,
            0x2, 0xa, 0x10, 0x46, 0x6f, 0x72, 0x6d, 0x61, 0x74, 0x53, 0x74, 0x72, 0x69, 0x6e, 0x67, 0x43, 0x6f, 0x64, 0x65, 0x6, 0xa, 0x32, 0x35, 0x33, 0x32, 0x33, 0x41, 0x37, 0x33, 0x32,
            0x45, 0x11, 0x46, 0x6f, 0x72, 0x6d, 0x61, 0x74, 0x53, 0x74, 0x72, 0x69, 0x6e, 0x67, 0x43, 0x6f, 0x64, 0x65, 0x57, 0x6, 0x14, 0x30, 0x30, 0x32, 0x35, 0x30, 0x30, 0x33, 0x32,
            0x30, 0x30, 0x33, 0x41, 0x30, 0x30, 0x37, 0x33, 0x30, 0x30, 0x32, 0x45, 0x0, 0x1, 0x8, 0x4c, 0x69, 0x73, 0x74, 0x54, 0x79, 0x70, 0x65, 0x7, 0xc, 0x72, 0x76, 0x6c, 0x73, 0x74,
            0x44, 0x65, 0x63, 0x69, 0x6d, 0x61, 0x6c, 0xa, 0x4c, 0x65, 0x66, 0x74, 0x49, 0x6e, 0x64, 0x65, 0x6e, 0x74, 0x3, 0xa8, 0x0, 0xb, 0x46, 0x69, 0x72, 0x73, 0x74, 0x49, 0x6e,
            0x64, 0x65, 0x6e, 0x74, 0x2, 0x0, 0xc, 0x4d, 0x61, 0x72, 0x6b, 0x65, 0x72, 0x49, 0x6e, 0x64, 0x65, 0x6e, 0x74, 0x3, 0x90, 0x0, 0x9, 0x46, 0x6f, 0x6e, 0x74, 0x2e, 0x53, 0x69,
            0x7a, 0x65, 0x2, 0xa, 0x10, 0x46, 0x6f, 0x72, 0x6d, 0x61, 0x74, 0x53, 0x74, 0x72, 0x69, 0x6e, 0x67, 0x43, 0x6f, 0x64, 0x65, 0x6, 0xa, 0x32, 0x35, 0x33, 0x33, 0x33, 0x41, 0x37,
            0x33, 0x32, 0x45, 0x11, 0x46, 0x6f, 0x72, 0x6d, 0x61, 0x74, 0x53, 0x74, 0x72, 0x69, 0x6e, 0x67, 0x43, 0x6f, 0x64, 0x65, 0x57, 0x6, 0x14, 0x30, 0x30, 0x32, 0x35, 0x30, 0x30,
            0x33, 0x33, 0x30, 0x30, 0x33, 0x41, 0x30, 0x30, 0x37, 0x33, 0x30, 0x30, 0x32, 0x45, 0x0, 0x1, 0x8, 0x4c, 0x69, 0x73, 0x74, 0x54, 0x79, 0x70, 0x65, 0x7, 0xc, 0x72, 0x76, 0x6c,
            0x73, 0x74, 0x44, 0x65, 0x63, 0x69, 0x6d, 0x61, 0x6c, 0xa, 0x4c, 0x65, 0x66, 0x74, 0x49, 0x6e, 0x64, 0x65, 0x6e, 0x74, 0x3, 0xd8, 0x0, 0xb, 0x46, 0x69, 0x72, 0x73, 0x74, 0x49,
            0x6e, 0x64, 0x65, 0x6e, 0x74, 0x2, 0x0, 0xc, 0x4d, 0x61, 0x72, 0x6b, 0x65, 0x72, 0x49, 0x6e, 0x64, 0x65, 0x6e, 0x74, 0x3, 0xc0, 0x0, 0x9, 0x46, 0x6f, 0x6e, 0x74, 0x2e, 0x53,
            0x69, 0x7a, 0x65, 0x2, 0xa, 0x10, 0x46, 0x6f, 0x72, 0x6d, 0x61, 0x74, 0x53, 0x74, 0x72, 0x69, 0x6e, 0x67, 0x43, 0x6f, 0x64, 0x65, 0x6, 0xa, 0x32, 0x35, 0x33, 0x34, 0x33, 0x41,
            0x37, 0x33, 0x32, 0x45, 0x11, 0x46, 0x6f, 0x72, 0x6d, 0x61, 0x74, 0x53, 0x74, 0x72, 0x69, 0x6e, 0x67, 0x43, 0x6f, 0x64, 0x65, 0x57, 0x6, 0x14, 0x30, 0x30, 0x32, 0x35, 0x30,
            0x30, 0x33, 0x34, 0x30, 0x30, 0x33, 0x41, 0x30, 0x30, 0x37, 0x33, 0x30, 0x30, 0x32, 0x45, 0x0, 0x1, 0x8, 0x4c, 0x69, 0x73, 0x74, 0x54, 0x79, 0x70, 0x65, 0x7, 0xc, 0x72, 0x76,
            0x6c, 0x73, 0x74, 0x44, 0x65, 0x63, 0x69, 0x6d, 0x61, 0x6c, 0xa, 0x4c, 0x65, 0x66, 0x74, 0x49, 0x6e, 0x64, 0x65, 0x6e, 0x74, 0x3, 0x8, 0x1, 0xb, 0x46, 0x69, 0x72, 0x73, 0x74,
            0x49, 0x6e, 0x64, 0x65, 0x6e, 0x74, 0x2, 0x0, 0xc, 0x4d, 0x61, 0x72, 0x6b, 0x65, 0x72, 0x49, 0x6e, 0x64, 0x65, 0x6e, 0x74, 0x3, 0xf0, 0x0, 0x9, 0x46, 0x6f, 0x6e, 0x74, 0x2e,
            0x53, 0x69, 0x7a, 0x65, 0x2, 0xa, 0x10, 0x46, 0x6f, 0x72, 0x6d, 0x61, 0x74, 0x53, 0x74, 0x72, 0x69, 0x6e, 0x67, 0x43, 0x6f, 0x64, 0x65, 0x6, 0xa, 0x32, 0x35, 0x33, 0x35, 0x33,
            0x41, 0x37, 0x33, 0x32, 0x45, 0x11, 0x46, 0x6f, 0x72, 0x6d, 0x61, 0x74, 0x53, 0x74, 0x72, 0x69, 0x6e, 0x67, 0x43, 0x6f, 0x64, 0x65, 0x57, 0x6, 0x14, 0x30, 0x30, 0x32, 0x35,
            0x30, 0x30, 0x33, 0x35, 0x30, 0x30, 0x33, 0x41, 0x30, 0x30, 0x37, 0x33, 0x30, 0x30, 0x32, 0x45, 0x0, 0x1, 0x8, 0x4c, 0x69, 0x73, 0x74, 0x54, 0x79, 0x70, 0x65, 0x7, 0xc, 0x72,
            0x76, 0x6c, 0x73, 0x74, 0x44, 0x65, 0x63, 0x69, 0x6d, 0x61, 0x6c, 0xa, 0x4c, 0x65, 0x66, 0x74, 0x49, 0x6e, 0x64, 0x65, 0x6e, 0x74, 0x3, 0x38, 0x1, 0xb, 0x46, 0x69, 0x72, 0x73,
            0x74, 0x49, 0x6e, 0x64, 0x65, 0x6e, 0x74, 0x2, 0x0, 0xc, 0x4d, 0x61, 0x72, 0x6b, 0x65, 0x72, 0x49, 0x6e, 0x64, 0x65, 0x6e, 0x74, 0x3, 0x20, 0x1, 0x9, 0x46, 0x6f, 0x6e, 0x74,
            0x2e, 0x53, 0x69, 0x7a, 0x65, 0x2, 0xa, 0x10, 0x46, 0x6f, 0x72, 0x6d, 0x61, 0x74, 0x53, 0x74, 0x72, 0x69, 0x6e, 0x67, 0x43, 0x6f, 0x64, 0x65, 0x6, 0xa, 0x32, 0x35, 0x33, 0x36,
            0x33, 0x41, 0x37, 0x33, 0x32, 0x45, 0x11, 0x46, 0x6f, 0x72, 0x6d, 0x61, 0x74, 0x53, 0x74, 0x72, 0x69, 0x6e, 0x67, 0x43, 0x6f, 0x64, 0x65, 0x57, 0x6, 0x14, 0x30, 0x30, 0x32,
            0x35, 0x30, 0x30, 0x33, 0x36, 0x30, 0x30, 0x33, 0x41, 0x30, 0x30, 0x37, 0x33, 0x30, 0x30, 0x32, 0x45, 0x0, 0x1, 0x8, 0x4c, 0x69, 0x73, 0x74, 0x54, 0x79, 0x70, 0x65, 0x7, 0xc,
            0x72, 0x76, 0x6c, 0x73, 0x74, 0x44, 0x65, 0x63, 0x69, 0x6d, 0x61, 0x6c, 0xa, 0x4c, 0x65, 0x66, 0x74, 0x49, 0x6e, 0x64, 0x65, 0x6e, 0x74, 0x3, 0x68, 0x1, 0xb, 0x46, 0x69, 0x72,
            0x73, 0x74, 0x49, 0x6e, 0x64, 0x65, 0x6e, 0x74, 0x2, 0x0, 0xc, 0x4d, 0x61, 0x72, 0x6b, 0x65, 0x72, 0x49, 0x6e, 0x64, 0x65, 0x6e, 0x74, 0x3, 0x50, 0x1, 0x9, 0x46, 0x6f, 0x6e,
            0x74, 0x2e, 0x53, 0x69, 0x7a, 0x65, 0x2, 0xa, 0x10, 0x46, 0x6f, 0x72, 0x6d, 0x61, 0x74, 0x53, 0x74, 0x72, 0x69, 0x6e, 0x67, 0x43, 0x6f, 0x64, 0x65, 0x6, 0xa, 0x32, 0x35, 0x33,
            0x37, 0x33, 0x41, 0x37, 0x33, 0x32, 0x45, 0x11, 0x46, 0x6f, 0x72, 0x6d, 0x61, 0x74, 0x53, 0x74, 0x72, 0x69, 0x6e, 0x67, 0x43, 0x6f, 0x64, 0x65, 0x57, 0x6, 0x14, 0x30, 0x30,
            0x32, 0x35, 0x30, 0x30, 0x33, 0x37, 0x30, 0x30, 0x33, 0x41, 0x30, 0x30, 0x37, 0x33, 0x30, 0x30, 0x32, 0x45, 0x0, 0x1, 0x8, 0x4c, 0x69, 0x73, 0x74, 0x54, 0x79, 0x70, 0x65,
            0x7, 0xc, 0x72, 0x76, 0x6c, 0x73, 0x74, 0x44, 0x65, 0x63, 0x69, 0x6d, 0x61, 0x6c, 0xa, 0x4c, 0x65, 0x66, 0x74, 0x49, 0x6e, 0x64, 0x65, 0x6e, 0x74, 0x3, 0x98, 0x1, 0xb, 0x46,
            0x69, 0x72, 0x73, 0x74, 0x49, 0x6e, 0x64, 0x65, 0x6e, 0x74, 0x2, 0x0, 0xc, 0x4d, 0x61, 0x72, 0x6b, 0x65, 0x72, 0x49, 0x6e, 0x64, 0x65, 0x6e, 0x74, 0x3, 0x80, 0x1, 0x9, 0x46,
            0x6f, 0x6e, 0x74, 0x2e, 0x53, 0x69, 0x7a, 0x65, 0x2, 0xa, 0x10, 0x46, 0x6f, 0x72, 0x6d, 0x61, 0x74, 0x53, 0x74, 0x72, 0x69, 0x6e, 0x67, 0x43, 0x6f, 0x64, 0x65, 0x6, 0xa, 0x32,
            0x35, 0x33, 0x38, 0x33, 0x41, 0x37, 0x33, 0x32, 0x45, 0x11, 0x46, 0x6f, 0x72, 0x6d, 0x61, 0x74, 0x53, 0x74, 0x72, 0x69, 0x6e, 0x67, 0x43, 0x6f, 0x64, 0x65, 0x57, 0x6, 0x14,
            0x30, 0x30, 0x32, 0x35, 0x30, 0x30, 0x33, 0x38, 0x30, 0x30, 0x33, 0x41, 0x30, 0x30, 0x37, 0x33, 0x30, 0x30, 0x32, 0x45, 0x0, 0x0, 0xf, 0x4f, 0x6e, 0x65, 0x4c, 0x65, 0x76,
            0x65, 0x6c, 0x50, 0x72, 0x65, 0x76, 0x69, 0x65, 0x77, 0x9, 0x5, 0x4c, 0x73, 0x74, 0x49, 0x44, 0x4, 0xef, 0x63, 0x53, 0x44, 0x0, 0x0, 0x2d, 0x39, 0x20, 0x30, 0x20, 0x30, 0x20,
            0x30, 0x20, 0x30, 0x20, 0x30, 0x20, 0x37, 0xd, 0xa, 0x30, 0x20
        };
        private static readonly byte[] RVF_DEFAULT_HEX_POST = { 0x20, 0x30, 0x20, 0x38, 0x20, 0x30, 0x20, 0x30, 0xD, 0xA };

        private const string LFD = @"«";
        private const string RFD = @"»";

        private static readonly Regex MAILREGEX = new Regex(@"^(?<user>[a-zA-Z0-9\._%+--!#\$%&]+)@(?<domain>[a-zA-Z0-9\.\-^ ]+)\.(?<tld>[a-zA-Z]{2,20})$");
        private static readonly Regex MAIL_SPLIT_REGEX = new Regex(@"[;|,|\s]+");
        private static readonly Regex MAIL_REMOVE_DISPLAY_NAME_QUOTES_REGEX = new Regex(@"""[^""]+""");
        private static readonly Regex MAIL_REMOVE_DISPLAY_NAME_ANGLE_BRAKETS_REGEX = new Regex(@"<[^>]+>");


        public static bool IsNullOrEmptyAfterTrim(this string input)
        {
            return string.IsNullOrWhiteSpace(input);
        }

        public static string NullifyIfEmpty(this string input, bool trim = true)
        {
            if (input == null)
            {
                return input;
            }

            if (trim && input.Trim().Length == 0)
            {
                return null; 
            }

            if (input.Length == 0)
            {
                return null;
            }

            return input;
        }

        public static string Truncate(this string input, int maxLength, bool addEllipsis = false)
        {
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }

            if (addEllipsis && maxLength < 5)
            {
                throw new ArgumentException("maxLenght should be more than 5 if ellipsis are added!");
            }

            if (addEllipsis)
            {
                if (input.Length > maxLength - 3)
                {
                    return input.Substring(0, maxLength - 3) + "...";
                }
                else
                {
                    return input;
                }
            }
            else
            {
                if (input.Length > maxLength)
                {
                    return input.Substring(0, maxLength);
                }
                else
                {
                    return input;
                }
            }
        }

        public static string ConcatStrings(this IEnumerable<string> list, string sepMid = @", ",
            string sepLastMid = null, string sepEnd = "", string sepBegin = "")
        {
            if (list == null)
            {
                return "";
            }

            var nonEmptyStrings = list.Where(x => !string.IsNullOrEmpty(x)).ToList();

            if (nonEmptyStrings.Count == 0)
            {
                return "";
            }

            if (nonEmptyStrings.Count == 1)
            {
                return sepBegin + nonEmptyStrings[0] + sepEnd;
            }

            // Use lastMid if one is specified. Otherwise use the same as the default sepMid.
            if (sepLastMid == null)
            {
                sepLastMid = sepMid;
            }

            var sb = new StringBuilder(sepBegin);
            for (int i = 0; i < nonEmptyStrings.Count; i++)
            {
                if (i == nonEmptyStrings.Count - 1)
                {
                    sb.Append(sepLastMid);
                }
                else if (i > 0)
                {
                    sb.Append(sepMid);
                }

                sb.Append(nonEmptyStrings[i]);
            }

            sb.Append(sepEnd);
            return sb.ToString();

        }

        public static void SplitAndExtract(this string input, char splitBy, params Action<string>[] mapper)
        {
            if (input.IsNullOrEmpty())
            {
                return;
            }

            var splitted = input.Split(splitBy);
            for (int i = 0; i < mapper.Length; i++)
            {
                if (i < splitted.Length)
                {
                    mapper[i].Invoke(SafeTrim(splitted[i]));
                }
                else
                {
                    mapper[i].Invoke(string.Empty);
                }
            }
        }

        public static string EnumParameters<T>(this IEnumerable<T> list, int indexOffset = 0, string paramTemplate = @"@{0}")
        {
            return list.Select((x, i) => string.Format(paramTemplate, i + indexOffset)).ConcatStrings(",", ",");
        }

        public static string Block(this string input, int groupSize, string sep = " ")
        {
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }

            var counter = 0;

            var builder = new StringBuilder();
            foreach (var c in input)
            {
                if (counter == groupSize)
                {
                    builder.Append(sep);
                    counter = 0;
                }

                builder.Append(c);
                counter++;

            }

            return builder.ToString();
        }

        public static string WithDefault(this string input, string fallBack)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return fallBack;
            }
            else
            {
                return input;
            }
        }

        public static string WithDefault(this string input, Func<string> fallbackValueProvider)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return fallbackValueProvider();
            }
            else
            {
                return input;
            }
        }

        public static T WithDefault<T>(this T input, T fallbackValue)
        {
            if (EqualityComparer<T>.Default.Equals(input, default(T)))
            {
                return fallbackValue;
            }
            else
            {
                return input;
            }
        }

        public static T? NullIf<T>(this T input, Func<T, bool> predicate) where T : struct
        {
            if (predicate(input))
            {
                return null;
            }
            else
            {
                return input;
            }
        }

        public static bool ContainsIgnoreCase(this string input, string subString)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return false;
            }
            // ReSharper disable once PossibleNullReferenceException
            return input.IndexOf(subString, StringComparison.OrdinalIgnoreCase) != -1;
        }

        public static string AppendIfNotEmpty(this string input, string add, string delimiter = null)
        {
            if (input.IsNullOrEmpty())
            {
                return add;
            }
            else if (add.IsNullOrEmpty())
            {
                return input;
            }
            else
            {
                return input + (delimiter ?? string.Empty) + add;
            }
        }

        public static string AddTrailingWhitespace(this string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return string.Empty;
            }

            return input + " ";
        }

        public static string JoinIfNotNullOrEmpty(string separator, params string[] input)
        {
            var res = "";
            separator = separator ?? ", ";
            foreach (var s in input)
            {
                if (res.IsNullOrEmpty())
                {
                    res = s;
                }
                else if (!s.IsNullOrEmpty())
                {
                    res = res + separator + s;
                }
            }

            return res;
        }

        private static string FirstNotNull(params string[] input)
        {
            if (input == null || input.Length == 0)
            {
                return "";
            }

            return input.FirstOrDefault(x => !string.IsNullOrEmpty(x));

        }

        public static bool In(this string input, params string[] compareTo)
        {
            return In(input, StringComparison.InvariantCultureIgnoreCase, compareTo);
        }

        public static bool In(this string input, StringComparison comparison = StringComparison.CurrentCultureIgnoreCase, params string[] compareTo)
        {
            if (input.IsNullOrEmptyAfterTrim())
            {
                return false;
            }

            if (compareTo == null || compareTo.Length == 0)
            {
                return false;
            }

            return compareTo.Any(x => input.Equals(x, comparison));

        }

        public static int CountStringOccurrences(this string text, string pattern)
        {
            // Loop through all instances of the string 'text'.
            if (string.IsNullOrWhiteSpace(text))
            {
                return 0;
            }

            if (string.IsNullOrWhiteSpace(pattern))
            {
                throw new ArgumentException(@"Pattern must not be null.", nameof(pattern));
            }

            int count = 0;
            int i = 0;

            while ((i = text.IndexOf(pattern, i)) != -1)
            {
                i += pattern.Length;
                count++;
            }

            return count;
        }

        // for letter replacements
        public static string SafeReplace(this string input, char oldChar, char newChar)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            return input.Replace(oldChar, newChar);
        }


        public static string SafeTrim(this string input)
        {
            return input?.Trim();
        }

        public static string SafeToUpper(this string input)
        {
            if (input == null)
            {
                return string.Empty;
            }

            return input.ToUpper();
        }

        public static string TrimLines(this string input, bool removeMultipleWhitespaces = true)
        {
            if (input == null)
            {
                return string.Empty;
            }

            var output = @"";
            var lines = input.Replace("\r", @"").Split('\n');
            foreach (var line in lines)
            {
                if (removeMultipleWhitespaces)
                {
                    output = output.AppendIfNotEmpty(line.ReplaceMultipleChars(@" ", @" ").Trim(), Environment.NewLine);
                }
                else
                {
                    output = output.AppendIfNotEmpty(line.Trim(), Environment.NewLine);
                }
            }

            return output;
        }

        public static string ReplaceMultipleChars(this string input, string old, string replacement)
        {
            if (input == null || old.IsNullOrEmpty())
            {
                return string.Empty;
            }

            if (replacement == null)
            {
                replacement = "";
            }

            var regex = $"{old}{{2,}}";

            // ReSharper disable once PossibleNullReferenceException
            return Regex.Replace(input, regex, replacement);

        }

        public static string Replace(this string str, string oldValue, string newValue, StringComparison comparisonType)
        {
            newValue = newValue ?? string.Empty;
            if (string.IsNullOrEmpty(str) ||
                string.IsNullOrEmpty(oldValue) ||
                oldValue.Equals(newValue, comparisonType))
            {
                return str;
            }

            int foundAt;
            if ((foundAt = str.IndexOf(oldValue, 0, comparisonType)) != -1)
            {
                do
                {
                    str = str.Remove(foundAt, oldValue.Length).Insert(foundAt, newValue);
                }
                while ((foundAt = str.IndexOf(oldValue, foundAt + newValue.Length, comparisonType)) != -1);
            }

            return str;
        }

        public static string Base64Encode(this string plainText)
        {
            if (plainText == null)
            {
                return plainText;
            }

            var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            return Convert.ToBase64String(plainTextBytes);
        }

        public static string Base64Decode(this string base64EncodedData)
        {
            if (base64EncodedData == null)
            {
                return base64EncodedData;
            }

            var base64EncodedBytes = Convert.FromBase64String(base64EncodedData);
            return Encoding.UTF8.GetString(base64EncodedBytes);
        }

        public static string FirstCharacterToLower(this string str)
        {
            if (String.IsNullOrEmpty(str)
                || Char.IsLower(str, 0))
                return str;

            return Char.ToLowerInvariant(str[0]) + str.Substring(1);
        }

        public static string StripHTML(this string input)
        {
            if (input.IsNullOrEmptyAfterTrim())
            {
                return string.Empty;
            }
            // first replace style block containg multiline css with empty string 
            string r = Regex.Replace(input, "<style.*?</style>", string.Empty, RegexOptions.Singleline | RegexOptions.IgnoreCase);

            // replace tiny little bit of html and replace it with text to keep links - the complete treatment in two steps
            r = Regex.Replace(r, "<a\\s+href=\"([^\"]+)\"[^>]*>(.{1,400})</a>", m => m.Groups.Count > 2 && m.Groups[1].Value != m.Groups[2].Value ? m.Groups[2].Value + "(" + m.Groups[1].Value + ")" : string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            r = Regex.Replace(r, "<.*?>", string.Empty, RegexOptions.Singleline);

            return NormalizeLineBreaks(Regex.Replace(HttpUtility.HtmlDecode(r).Replace("\t", string.Empty).Trim(), @"^\s+", "\r\n", RegexOptions.IgnoreCase | RegexOptions.Multiline), "\r\n");
        }

        public static bool TryGetLastNumber(this string input, out int number)
        {
            number = 0;
            if (string.IsNullOrWhiteSpace(input))
            {
                return false;
            }

            const string lastNumber = @"\d+(?=\D*$)";
            var match = Regex.Match(input, lastNumber);
            if (match.Success && int.TryParse(match.Value, out int tmp))
            {
                number = tmp;
                return true;
            }
            else
            {
                return false;
            }
        }

        public static string StripMarkdown(this string input)
        {
            if (input.IsNullOrEmptyAfterTrim())
            {
                return string.Empty;
            }

            // normalize to /r/n and replace /r/n/r/n with /r/nLINE_BREAK/r/n as
            // markdown ignores empty lines
            input = input.NormalizeLineBreaks().Trim('\r', '\n', ' ', '\t');

            var pipelineBuilder = new MarkdownPipelineBuilder().UseSoftlineBreakAsHardlineBreak();
            pipelineBuilder.BlockParsers.RemoveAll(ip => ip is Markdig.Parsers.ListBlockParser);
            var pipeline = pipelineBuilder.Build();

            return Markdig.Markdown.ToPlainText(input.Replace("\r\n\r\n", "\r\nLINE_BREAK\r\n"), pipeline)
                .Replace("LINE_BREAK", "")
                .Trim(new[] { '\r', '\n', ' ', '\t' })
                .NormalizeLineBreaks();
        }

        public static string NormalizeLineBreaks(this string input, string linebreak = "\r\n")
        {
            if (String.IsNullOrEmpty(input))
                return input;
            return Regex.Replace(input, @"\r\n|\n\r|\n|\r", linebreak);
        }

        private static readonly Regex ONLY_WORD_CHARACTERS = new Regex("[^a-zA-Z0-9]");

        public static bool IsTmpId(this string input)
        {
            if (input.IsNullOrEmptyAfterTrim())
            {
                return false;
            }

            return input.ToInt() == 0;
        }

        public static bool IsTmpId(this GlobalId input)
        {
            if (input.IsEmpty() || input.LocalId.IsNullOrEmptyAfterTrim())
            {
                return false;
            }

            return input.LocalId.ToInt() == 0;
        }


        public static bool ToBoolean(this string input)
        {
            var cleanedUpInput = (input ?? "").ToLower().Trim();
            if (cleanedUpInput == "1" ||
                cleanedUpInput == "true" || // englisch
                cleanedUpInput == "j" || // deutsch
                cleanedUpInput == "t" ||
                cleanedUpInput == "w"
            )
            {
                return true;
            }

            return false;
        }

        public static bool ToBoolean(this object input)
        {
            if (input == null)
            {
                return false;
            }

            return ToBoolean(input.ToString());
        }

        public static int ToInt(this string input)
        {
            int n;
            int.TryParse(input, out n);
            return n;
        }

        public static long ToLong(this string input)
        {
            long n;
            long.TryParse(input, out n);
            return n;
        }

        public static short ToShort(this string input)
        {
            short n;
            short.TryParse(input, out n);
            return n;
        }

        public static short ToShort(this int input)
        {
            var output = 0;
            try
            {
                output = Convert.ToInt16(input);
            }
            catch (OverflowException)
            {
                // overflow
            }

            return (short)output;
        }

        public static int ToInt(this object input)
        {
            if (input == null)
            {
                return 0;
            }

            return ToInt(input.ToString());
        }

        public static bool IsValidInt(this string input)
        {
            int n;
            return int.TryParse(input, out n);
        }

        public static decimal ToDecimal(this string input)
        {
            decimal n;
            decimal.TryParse(input, out n);
            return n;
        }

        public static decimal ToDecimal(this float input)
        {
            decimal retVal = decimal.Zero;
            try
            {
                retVal = Convert.ToDecimal(input);
            }
            catch (OverflowException)
            {
                // overflow
            }

            return retVal;
        }

        public static decimal ToDecimal(this double input)
        {
            decimal retVal = decimal.Zero;
            try
            {
                retVal = Convert.ToDecimal(input);
            }
            catch (OverflowException)
            {
                // overflow
            }

            return retVal;
        }

        public static decimal? ToDecimal(this object input)
        {
            if (input == null)
            {
                return null;
            }

            decimal? retVal;
            try
            {
                retVal = Convert.ToDecimal(input);
            }
            catch (OverflowException)
            {
                // overflow
                retVal = decimal.Zero;
            }
            catch (InvalidCastException)
            {
                // invalid cast
                retVal = decimal.Zero;
            }
            catch (FormatException)
            {
                // invalid format
                retVal = decimal.Zero;
            }

            return retVal;
        }

        public static decimal? ToDecimal(this double? input)
        {
            if (input == null)
            {
                return null;
            }

            decimal? retVal;
            try
            {
                retVal = Convert.ToDecimal(input);
            }
            catch (OverflowException)
            {
                // overflow
                retVal = decimal.Zero;
            }

            return retVal;
        }

        public static string ExtractNumbers(this string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }

            return System.Text.RegularExpressions.Regex.Replace(input, @"[^\d]", "");
        }

        public static DateTime ToDateTime(this string input)
        {
            DateTime datum;
            DateTime.TryParse(input, out datum);
            return datum;
        }

        public static bool IsValidDate(this string input)
        {
            if (string.IsNullOrEmpty(input))
                return false;
            DateTime dt;
            return DateTime.TryParse(input, out dt);
        }

        public static byte[] StringToByteArray(this string hex)
        {
            if (string.IsNullOrEmpty(hex))
            {
                return new byte[0];
            }

            var len = hex.Length;

            var bytes = new byte[len / 2];

            for (var i = 0; i < len; i += 2)
            {
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            }

            return bytes;
        }

        public static string ByteArrayToHexString(this byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
            {
                return string.Empty;
            }

            var hex = "";
            for (var i = 0; i < bytes.Length; i++)
            {
                hex = $"{hex}{bytes[i]:X2}";
            }

            return hex;
        }

        public static byte[] Combine(byte[] firstArray, byte[] secondArray)
        {
            var combinedArray = new byte[firstArray.Length + secondArray.Length];
            Buffer.BlockCopy(firstArray, 0, combinedArray, 0, firstArray.Length);
            Buffer.BlockCopy(secondArray, 0, combinedArray, firstArray.Length, secondArray.Length);

            return combinedArray;
        }

        public static byte[] ToRVFBytes(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return null;
            }

            input = input.Trim();

            // bytes for line count
            var lineCount =
                input.Count(c => c == '\n') + 1;
            var lineCountBytes =
                Encoding.ASCII.GetBytes(
                    lineCount
                        .ToString());

            // bytes for the text; line breaks become paragraph separators
            var dataBytes =
                Encoding.Unicode.GetBytes(
                    input.Replace("\r", "").Replace("\n"
                        , "\u2029"));

            var allBytes = new byte[RVF_DEFAULT_HEX_PRE.Length + RVF_DEFAULT_HEX_POST.Length
                                                               + lineCountBytes.Length +
                                                               dataBytes.Length];
            Buffer.BlockCopy(RVF_DEFAULT_HEX_PRE, 0, allBytes, 0, RVF_DEFAULT_HEX_PRE.Length);
            Buffer.BlockCopy(lineCountBytes, 0, allBytes, RVF_DEFAULT_HEX_PRE.Length, lineCountBytes.Length);
            Buffer.BlockCopy(RVF_DEFAULT_HEX_POST, 0, allBytes, RVF_DEFAULT_HEX_PRE.Length + lineCountBytes.Length,
                RVF_DEFAULT_HEX_POST.Length);

            Buffer.BlockCopy(dataBytes, 0, allBytes,
                RVF_DEFAULT_HEX_PRE.Length + lineCountBytes.Length + RVF_DEFAULT_HEX_POST.Length, dataBytes.Length);

            return allBytes;
        }

        public static string OnlyWordCharacters(this string input, bool toUpper)
        {
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }

            if (toUpper)
            {
                return ONLY_WORD_CHARACTERS.Replace(input, string.Empty).ToUpper();
            }

            return ONLY_WORD_CHARACTERS.Replace(input, string.Empty);
        }

        public static string TidyUpForSearch(this string input, bool justTitel = false, bool toUpper = false,
            bool justNumbers = false)
        {
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }

            input = toUpper ? input.ToUpper() : input.ToLower();

            if (justNumbers)
            {
                var replace = new Regex("[^0-9]+", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                return replace.Replace(input, "");
            }

            if (!justTitel)
            {
                var replace2 = new Regex("[éèê]+", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                input = replace2.Replace(input, "e");
                var replace3 = new Regex("[áàâ]+", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                input = replace3.Replace(input, "a");
                var replace4 = new Regex("[óòô]+", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                input = replace4.Replace(input, "o");
                var replace5 = new Regex("[úùû]+", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                input = replace5.Replace(input, "u");
                var replace6 = new Regex("[íìî]+", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                input = replace6.Replace(input, "i");
                input = input.Replace(" ", "");
                input = input.Replace("ä", "ae");
                input = input.Replace("ö", "oe");
                input = input.Replace("ü", "ue");
                input = input.Replace("ß", "ss");
            }

            input = input.Replace("strasse", "str.");
            input = input.Replace("prof.", "");
            input = input.Replace("dipl.", "");
            input = input.Replace("dr.", "");
            if (!justTitel)
            {
                var replace7 = new Regex("[^0-9a-z]+", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                input = replace7.Replace(input, "");
            }
            else
            {
                input = input.Trim();
            }

            return input;
        }

        public static string TidyUpBankdata(this string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }

            return Regex.Replace(input, @"[^0-9a-zA-Z]+", "").ToUpper();
        }


        public static bool RobustEquals(this string input, string other, bool tidyUp = true)
        {
            if (tidyUp)
            {
                return !string.IsNullOrEmpty(input) && !string.IsNullOrEmpty(other) &&
                       string.Equals(input.TidyUpForSearch(),
                           other.TidyUpForSearch(), StringComparison.OrdinalIgnoreCase);
            }

            return string.IsNullOrEmpty(input) == false && string.IsNullOrEmpty(other) == false &&
                   input.Trim().ToLower() == other.Trim().ToLower();
        }


        public static string Encrypt(this string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            var arrayInput = new UnicodeEncoding().GetBytes(input);
            var pdb = new PasswordDeriveBytes(Key,
                Encoding.ASCII.GetBytes("SALT_PLACEHOLDER"));
            var r = Rijndael.Create();
            r.Key = pdb.GetBytes(32);
            r.IV = pdb.GetBytes(16);
            using (var ms = new MemoryStream())
            using (var cs = new CryptoStream(ms, r.CreateEncryptor(), CryptoStreamMode.Write))
            {
                cs.Write(arrayInput, 0, arrayInput.Length);
                cs.Close();
                var arrayOutput = ms.ToArray();
                ms.Close();
                var result = Convert.ToBase64String(arrayOutput);
                return result;
            }
        }

        public static string Decrypt(this string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            var arrayInput = Convert.FromBase64String(input);
            var pdb = new PasswordDeriveBytes(Key,
                Encoding.ASCII.GetBytes("SALT_PLACEHOLDER"));
            using (var ms = new MemoryStream())
            {
                var r = Rijndael.Create();
                r.Key = pdb.GetBytes(32);
                r.IV = pdb.GetBytes(16);
                using (var cs = new CryptoStream(ms, r.CreateDecryptor(), CryptoStreamMode.Write))
                {
                    cs.Write(arrayInput, 0, arrayInput.Length);
                    cs.Close();
                    var result = new UnicodeEncoding().GetString(ms.ToArray());
                    return result;
                }
            }
        }

        public static IList<string> ParseArguments(this string input)
        {
            var strLine = new StringBuilder();
            IList<string> lstArguments = new List<string>();
            var brackets = 0;
            foreach (var c in input)
            {
                switch (c)
                {
                    case '(':
                        brackets++;
                        strLine.Append(c);
                        break;
                    case ')':
                        brackets--;
                        strLine.Append(c);
                        break;
                    case ',':
                        if (brackets == 0)
                        {
                            lstArguments.Add(strLine.ToString().Trim());
                            strLine.Length = 0;
                        }
                        else
                        {
                            strLine.Append(c);
                        }

                        break;
                    default:
                        strLine.Append(c);
                        break;
                }
            }

            var sLine = strLine.ToString();
            if (!string.IsNullOrEmpty(sLine))
            {
                lstArguments.Add(sLine.Trim());
            }

            return lstArguments;
        }

        public static string RemoveGuids(this string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            var pattern = @"[0-9A-F]{8}-([0-9A-F]{4}-){3}[0-9A-F]{12}";
            var cleansed = Regex.Replace(input, pattern, "id", RegexOptions.IgnoreCase);
            return cleansed;
        }

        /*
        Test the string to see if it is an 'array' i.e it starts with '[' and ends with ']'
        Or it is block contained in parenthesis i.e it starts with '(' and ends with ')'
        @param result elements of array as out parameter.
        */

        public static bool TryParseArray(this string input, out IList<string> result)
        {
            if (string.IsNullOrWhiteSpace(input) || input.Length < 2)
            {
                result = null;
                return false;
            }

            if ((input.StartsWith("[")
                 && input.EndsWith("]"))
                || (input.StartsWith("(")
                    && input.EndsWith(")")))
            {
                input = input.Substring(1, input.Length - 2);
            }
            else
            {
                result = null;
                return false;
            }

            result = ParseArguments(input);

            for (var i = 0; i < result.Count; i++)
            {
                var current = result[i]?.Trim() ?? string.Empty;
                if (current.Length >= 2)
                {
                    if (current.StartsWith(@"'")
                        && current.EndsWith(@"'"))
                    {
                        current = current.Substring(1, current.Length - 2);
                    }
                    else if (current.StartsWith(@"""")
                             && current.EndsWith(@""""))
                    {
                        current = current.Substring(1, current.Length - 2);
                    }
                }

                result[i] = current;
            }

            return true;
        }

        /// <summary>
        /// Parses a comma delimited list into an array list. The list contains string values 
        /// </summary>
        /// <param name="input"> Comma delimited string</param>
        /// <returns>Array list containing the string values</returns>
        public static IList<string> KommaParser(string input)
        {
            var strLine = "";
            var brackets = 0;
            var lstVals = new List<string>();
            foreach (var c in input) //fetch arguments
            {
                switch (c)
                {
                    case '(':
                        strLine += c;
                        brackets += 1;
                        break;
                    case ')':
                        strLine += c;
                        brackets -= 1;
                        break;
                    case ',':
                        if (brackets == 0)
                        {
                            brackets = 0;
                            lstVals.Add(strLine.Trim());
                            strLine = "";
                        }
                        else
                        {
                            strLine += c;
                        }

                        break;
                    default:
                        strLine += c;
                        break;
                }
            }

            return lstVals;
        }


        public static List<KeyValuePair<string, string>> ParseFieldNames(string input, string fieldNamePattern)
        {
            var res = new List<KeyValuePair<string, string>>();
            if (input.IsNullOrEmptyAfterTrim())
            {
                return res;
            }

            if (fieldNamePattern.IsNullOrEmptyAfterTrim())
            {
                return res;
            }

            var allFieldMatches = Regex.Matches(input, fieldNamePattern, RegexOptions.IgnoreCase);
            for (int indexMatches = 0; indexMatches < allFieldMatches.Count; indexMatches++)
            {
                var currentMatch = allFieldMatches[indexMatches];
                var fieldName = (currentMatch.Groups.Count > 1 ? currentMatch.Groups[1].Value : currentMatch.Value).Trim();

                // the value is the bit of information between the start of the next field and the start of the current field
                // note we don't use the start of the field name as the name includes opening brackets which are in fact part 
                // of the fields value
                var start = currentMatch.Index + currentMatch.Length;
                if (indexMatches < allFieldMatches.Count - 1)
                {
                    // this is NOT the last occurence of a relevant field so take the string up to the natural end of the 
                    // field which is the beginning of the next field

                    var nextMatch = allFieldMatches[indexMatches + 1];

                    var fieldValue = input.Substring(start, nextMatch.Index - start).Trim();
                    res.Add(new KeyValuePair<string, string>(fieldName, fieldValue));
                }
                else
                {
                    // this is the last occurence of a relevant field so intake the rest fo the string
                    var fieldValue = input.Substring(start).Trim();
                    res.Add(new KeyValuePair<string, string>(fieldName, fieldValue));
                }
            }

            return res;
        }

        /// <summary>
        /// Evaluates a string and replaces all variables in the string with it's given values 
        /// </summary>
        /// <param name="variables"> Dictionary containing the variable name and value"/></param>
        /// <param name="input">The string that needs to be evaluated</param>
        /// <param name="variablesRegex">Regex that decribes how a variable is marked</param>
        /// <param name="errorOnMissing">Throws exception if variable is not found in dictionary</param>
        /// <param name="defaultValueOnMissing">If a variable is not found in expression, it will be replaced with this value.</param>
        /// <returns>Evaluated string</returns>
        public static string Eval(
            this IDictionary<string, string> variables,
            string input,
            Regex variablesRegex,
            bool errorOnMissing = false,
            string defaultValueOnMissing = null
        )
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return string.Empty;
            }

            return InternalEval(variables, input, variablesRegex, errorOnMissing, defaultValueOnMissing);
        }

        private static string InternalEval(
            this IDictionary<string, string> variables,
            string input,
            Regex variablesRegex,
            bool errorOnMissing,
            string defaultValueOnMissing = null,
            int recursionDepth = 0
        )
        {
            if (recursionDepth > MaxRecursion)
            {
                throw new OverflowException("Circular reference between variables!");
            }

            try
            {
                var res = variablesRegex.Replace(
                    input,
                    (match) =>
                    {
                        var matchKey = match.Groups[1].Value;
                        if (variables.TryGetValue(matchKey, out var insertVal))
                        {
                            if (variablesRegex.IsMatch(insertVal))
                            {
                                // we found a variable AND it contained a variable. Do recursion.
                                return InternalEval(variables, insertVal, variablesRegex, errorOnMissing,
                                    defaultValueOnMissing, recursionDepth + 1);
                            }
                            else
                            {
                                return insertVal;
                            }
                        }
                        else
                        {
                            // variable not found in variables. It might be a valid SQL variable that is declared
                            // inside script, so check and keep if true.
                            if (
                                Regex.IsMatch(
                                    input,
                                    @"(declare)\s+(@" + matchKey + ")",
                                    RegexOptions.IgnoreCase
                                )
                            )
                            {
                                // variable has been declare within template itself. Keep it in order to retain the declaration
                                // of the variable itself (additionally, we avoid running into 'inlining an uninitialized variable' exceptions)
                                return match.Value;
                            }

                            // if the variable has not been declared within the template, then handle missing variables
                            // according to settings:
                            // two options here:
                            // case 1: We throw an exception if a variable could not be found:
                            if (errorOnMissing)
                            {
                                throw new KeyNotFoundException("Variable " + matchKey + " not available in variable list.");
                            }

                            // case 2: we used a default value that shel used in place of the variable
                            if (defaultValueOnMissing != null)
                            {
                                return defaultValueOnMissing;
                            }

                            // case 3: Everything is fine and we simple retain the variable in the expression
                            return match.Value;
                        }
                    }
                );

                return res;
            }
            catch (OverflowException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Could not evaluate expression '{0}'", input), ex);
            }
        }

        /// <summary>
        /// Tests an string to check if it contains a valid email address.
        /// </summary>
        /// <param name="input"></param>
        /// <returns>bool</returns>
        public static bool IsValidEmail(this string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return false;
            }

            return MAILREGEX.IsMatch(input);
        }

        public static bool TryParseEmailDomain(this string input, out string domain)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                domain = null;
                return false;
            }

            var result = MAILREGEX.Match(input.Trim());

            if (result.Success &&
               result.Groups[@"domain"].Success &&
               result.Groups[@"tld"].Success)
            {
                domain = $"{result.Groups[@"domain"]?.Value}.{result.Groups[@"tld"]?.Value}";
                return true;
            }

            domain = null;
            return false;
        }
        /// <summary>
        /// Parses a semicolon or comma separated list of email addresses into an string collection of addresses. 
        /// </summary>
        /// <param name="emails"></param>
        /// <returns>IEnumerable<string></returns>
        /// <example>
        /// var mailcollection = "\"my name\" &lt;email@mail.example&gt;, \"your name\" &lt;email2@mail.example&gt;".ParseEmails();
        /// Yields the values "email@mail.example", "email2@mail.example"
        /// </example>
        public static IEnumerable<string> ParseEmails(this string emails)
        {
            if (!string.IsNullOrWhiteSpace(emails))
            {
                // remove everything in quotes and angle brakets from the string to ensure we don't have false matches
                // E.g. "my name" <email@mail.example>: this would match email@mail.example and my@name
                emails = MAIL_REMOVE_DISPLAY_NAME_QUOTES_REGEX.Replace(emails, string.Empty);
                emails = MAIL_REMOVE_DISPLAY_NAME_ANGLE_BRAKETS_REGEX.Replace(emails, string.Empty);
                foreach (var mail in MAIL_SPLIT_REGEX.Split(emails.Trim()))
                {
                    if (!string.IsNullOrWhiteSpace(mail)) yield return mail;
                }
            }
        }

        public static bool IsValidRegex(this string pattern)
        {
            if (string.IsNullOrEmpty(pattern))
                return false;

            try
            {
                Regex.Match("", pattern);
            }
            catch (ArgumentException)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Tests an string to check if it contains a valid IBAN
        /// </summary>
        /// <param name="input"></param>
        /// <returns>bool</returns>
        public static bool IsIban(this string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return false;
            }

            if (Regex.IsMatch(input.OnlyWordCharacters(true), "^[A-Z]{2,2}[0-9]{2,2}[a-zA-Z0-9]{1,30}$"))
            {
                //it is the structure given in ISO 13616-1:2007. It may or may not be correct Chacksum
                return true;
            }

            return false;
        }

        /// <summary>
        /// Tests if a string is a valid german IBAN. This function assumes that the IBAN is correctly formated.
        /// </summary>
        /// <param name="input">The IBAN to be tested</param>
        /// <returns>bool</returns>
        public static bool IsGermanIban(this string input)
        {
            return input?.StartsWith("de", StringComparison.OrdinalIgnoreCase) ?? false;
        }

        /// <summary>
        /// Tests an string to check if it contains a valid BIC
        /// </summary>
        /// <param name="input"></param>
        /// <returns>bool</returns>
        public static bool IsBic(this string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return false;
            }

            if (Regex.IsMatch(input.OnlyWordCharacters(true),
                "^[A-Z]{6,6}[A-Z2-9][A-NP-Z0-9]([A-Z0-9]{3,3}){0,1}$"))
            {
                //ISO 9362
                return true;
            }

            return false;
        }


        /// <summary>
        /// Obfuscated e-mail addresses to prevent against spam
        /// </summary>
        /// <param name="input"></param>
        /// <returns>the obfuscated mail address</returns>
        public static string ObfuscateEmail(this string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return input;
            }

            return MAILREGEX.Replace(input,
                m => $"{m.Groups[@"user"].Value.Substring(0, 1)}***@{m.Groups[@"domain"].Value.Substring(0, 1)}***.{m.Groups[@"tld"].Value}");
        }

        public static string Mod11(this string prefix, string value)
        {
            if (value.IsNullOrEmpty())
            {
                return value;
            }

            var prefixLength = (prefix ?? string.Empty).Length;
            var full = value.Length + prefixLength;
            if (full > 11)
            {
                throw new ArgumentOutOfRangeException(@"Mod11 input cannot be longer than 11 characters");
            }

            string input;
            if (full < 11)
            {
                input = (prefix ?? string.Empty) + value.PadLeft(11 - prefixLength, '0');
            }
            else
            {
                input = (prefix ?? string.Empty) + value;
            }

            if (!Regex.IsMatch(input, @"(\d){11}"))
            {
                throw new ArgumentException(@"Mod11 input may only contain numbers.");
            }

            var valueToMulitply = 0;
            for (var i = 0; i < 11; i++)
            {
                var parsedValue = input[i].ToInt();
                var parsedMod = Mod11Factors[i].ToInt();
                valueToMulitply += (parsedValue * parsedMod);
            }

            var mod = valueToMulitply % 11;

            return input + (11 - mod > 9 ? "0" : (11 - mod).ToString());
        }

        public static string Mod11B(this string prefix, string value)
        {
            if (value.IsNullOrEmpty())
            {
                return value;
            }

            var prefixLength = (prefix ?? string.Empty).Length;
            var full = value.Length + prefixLength;
            if (full > 12)
            {
                throw new ArgumentOutOfRangeException(@"Mod11 input cannot be longer than 12 characters");
            }

            string input;
            if (full < 12)
            {
                input = (prefix ?? string.Empty) + value.PadLeft(12 - prefixLength, '0');
            }
            else
            {
                input = (prefix ?? string.Empty) + value;
            }

            if (!Regex.IsMatch(input, @"(\d){12}"))
            {
                throw new ArgumentException(@"Mod11 input may only contain numbers.");
            }

            var valueToMulitply = 0;
            for (var i = 0; i < 12; i++)
            {
                var parsedValue = input[i].ToInt();
                var parsedMod = Mod11BFactors[i].ToInt();
                valueToMulitply += (parsedValue * parsedMod);
            }

            var mod = valueToMulitply % 11;

            return input + (11 - mod > 9 ? "0" : (11 - mod).ToString());
        }

        private const string Mod11Factors = "65432765432";
        private const string Mod11BFactors = "765432765432";

        public static Stream ToStream(this string s)
        {
            var stream = new MemoryStream();
            var writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }

        public static string AddQueryParam2(this string url,
            string key,
            string val,
            bool encode = true)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }

            const string prefix = "?";

            var indexOfHash = url.IndexOf('#');
            // We don't want to play with URLs that already contain the '?', except if they are after the '#'
            var appender = (url.IndexOf('?') == -1 || (indexOfHash > -1 && url.IndexOf('?', indexOfHash) == -1))
                ? prefix
                : "&";

            var extension = string.Concat(appender, key, "=", encode ? val.UrlEncode(false) : val);
            return url + extension;
        }

    }
}
