#!/bin/sh
# Started by the sample movie's Launch command: notes its arguments beside itself.
echo "hello $*" > "$(dirname "$0")/launched.txt"
echo "hello $*"
