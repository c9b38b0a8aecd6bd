/*
 * A generic response envelope that holds an integer status Code, a Message and a typed Data
 * payload, with static factories that pair each status constant with a default or caller-given
 * message.
 */
using System;

namespace OctoIsBusyApp.Entity
{
    public class BaseResponse<T>
    {
        public const int CODE_SUCCESS = 200;
        public const int CODE_FAIL = 500;
        /// <summary>
        /// Shares the value 500 with CODE_FAIL, so a Code of 500 alone cannot tell the two apart.
        /// </summary>
        public const int CODE_ERROR = 500;
        /// <summary>
        /// 300 is used here for the not-logged-in status.
        /// </summary>
        public const int CODE_NO_LOGIN = 300;
        public const int CODE_UNAUTHORIZED = 401;
        public const int CODE_FORBIDDEN = 403;

        public int Code { get; set; }
        public String Message { get; set; }
        public T Data { get; set; }

        /// <summary>
        /// Starts as success with an empty message; Data keeps default(T) until it is assigned.
        /// </summary>
        public BaseResponse()
        {
            this.Code = CODE_SUCCESS;
            this.Message = "";
        }

        /// <summary>
        /// Data is left at default(T) by this constructor too, so none of the factories below set a
        /// payload.
        /// </summary>
        public BaseResponse(int code, string message)
        {
            this.Code = code;
            this.Message = message;
        }

        public static BaseResponse<T> Success()
        {
            return new BaseResponse<T>(CODE_SUCCESS, "Ok");
        }

        public static BaseResponse<T> Success(string message)
        {
            return new BaseResponse<T>(CODE_SUCCESS, message);
        }

        public static BaseResponse<T> Error(string message)
        {
            return new BaseResponse<T>(CODE_FAIL, message);
        }

        public static BaseResponse<T> Error()
        {
            // Error() yields Code 500 with the fixed message "500错误!"; Error(message) keeps the
            // code and swaps in the text.
            return new BaseResponse<T>(CODE_FAIL, "500错误!");
        }

        public static BaseResponse<T> Unauthorized()
        {
            return new BaseResponse<T>(CODE_UNAUTHORIZED, "401错误!");
        }

        public static BaseResponse<T> Unauthorized(string message)
        {
            return new BaseResponse<T>(CODE_UNAUTHORIZED, message);
        }

        public static BaseResponse<T> Forbidden()
        {
            return new BaseResponse<T>(CODE_FORBIDDEN, "403错误!");
        }

        public static BaseResponse<T> Forbidden(string message)
        {
            return new BaseResponse<T>(CODE_FORBIDDEN, message);
        }

        public static BaseResponse<T> NoLogin()
        {
            return new BaseResponse<T>(CODE_NO_LOGIN, "未登录!");
        }

        public static BaseResponse<T> NoLogin(string message)
        {
            return new BaseResponse<T>(CODE_NO_LOGIN, message);
        }
    }
}
