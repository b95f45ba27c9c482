using SukuyoPro.Application.Readings;
using SukuyoPro.Core.Domain;
