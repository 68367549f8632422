/* Stand-in for Apple's Objective-C runtime library (/usr/lib/libobjc.dylib) as the OpenUDID binding (004) calls it:
 * objc_msgSend only records the last message sent (receiver, selector, first argument) and returns 0, so the
 * managed ObjCRuntime.Runtime.LastMessage can read it back. Built into libobjcstub.so by Xamarin.iOS.csproj;
 * ObjCRuntime maps "/usr/lib/libobjc.dylib" to that library. No real Objective-C runtime is involved. */
#include <stdint.h>

static intptr_t last_receiver, last_selector, last_argument;
static long message_count;

intptr_t objc_msgSend(intptr_t receiver, intptr_t selector, intptr_t argument)
{
	last_receiver = receiver;
	last_selector = selector;
	last_argument = argument;
	message_count++;
	return 0;
}

/* Copies out the last message; returns how many messages were sent so far. */
long objcstub_last_message(intptr_t *receiver, intptr_t *selector, intptr_t *argument)
{
	*receiver = last_receiver;
	*selector = last_selector;
	*argument = last_argument;
	return message_count;
}
